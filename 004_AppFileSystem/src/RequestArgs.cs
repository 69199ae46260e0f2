/*
 * Carries the inputs and results of drive and file operations as plain settable properties, with
 * no behaviour of their own. Each type derives from RequestBase or FileRequest and adds only the
 * fields its operation needs; FileInfoArgs wraps a FileInformation from the Dokan library.
 */
using Dokan;
using System;
using System.IO;

namespace App.FileSystem
{
    /// <summary>
    /// Sizes are unsigned, so they cannot be negative. The three values are independent properties,
    /// and nothing here keeps them consistent with one another.
    /// </summary>
    public sealed class DriveSpaceInfo : RequestBase
    {
        public ulong FreeBytesAvailable { get; set; }
        public ulong TotalBytes { get; set; }
        public ulong TotalFreeBytes { get; set; }
    }

    public sealed class FileInfoArgs : FileRequest
    {
        public FileInformation FileInfo { get; set; }
    }

    /// <summary>
    /// Offset and Length are signed longs with no range check here, so negative values pass through
    /// unchanged.
    /// </summary>
    public sealed class RangeArgs : FileRequest
    {
        public long Offset { get; set; }
        public long Length { get; set; }
    }

    public sealed class MountingRequest : RequestBase
    {
    }

    public sealed class RenameArgs : FileRequest
    {
        public string NewName { get; set; }
        public bool Replace { get; set; }
    }

    public sealed class OpenDirectoryRequest : FileRequest
    {
    }

    /// <summary>
    /// Buffer, ReadBytes and Offset are independent properties; nothing here ties ReadBytes to the
    /// length of Buffer.
    /// </summary>
    public sealed class ReadFileRequest : FileRequest
    {
        public byte[] Buffer { get; set; }
        public uint ReadBytes { get; set; }
        public long Offset { get; set; }
    }

    /// <summary>
    /// SetLengthArgs and ResizeArgs have the same shape, a single long Length, but are distinct
    /// types.
    /// </summary>
    public sealed class SetLengthArgs : FileRequest
    {
        public long Length { get; set; }
    }

    public sealed class ResizeArgs : FileRequest
    {
        public long Length { get; set; }
    }

    public sealed class AttributesArgs : FileRequest
    {
        public FileAttributes Attributes { get; set; }
    }

    public sealed class FileTimesArgs : FileRequest
    {
        public DateTime CreationTime { get; set; }
        public DateTime LastAccessTime { get; set; }
        public DateTime LastWriteTime { get; set; }
    }

    public sealed class UnlockArgs : FileRequest
    {
        public long Offset { get; set; }
        public long Length { get; set; }
    }

    public sealed class UnmountRequest : RequestBase
    {
    }

    /// <summary>
    /// Same shape as ReadFileRequest, with WrittenBytes in place of ReadBytes.
    /// </summary>
    public sealed class WriteFileRequest : FileRequest
    {
        public byte[] Buffer { get; set; }
        public uint WrittenBytes { get; set; }
        public long Offset { get; set; }
    }
}
