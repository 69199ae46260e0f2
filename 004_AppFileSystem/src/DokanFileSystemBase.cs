/*
 * Adapts the Dokan operations interface to a set of abstract handlers: each public operation
 * copies its arguments into a request object, prefixes file names with PathPrefix, may extend the
 * Dokan timeout, calls the matching protected Handle method, copies any ref outputs back and
 * returns the int from the handler result's Evaluate. Subclasses implement only the Handle methods
 * and pass values back by filling request fields. Every call reads the prefix and timeout
 * settings, which are shared instance state, so changes apply to later operations. Disk space
 * reads and capacity changes are surfaced through events, alongside logging, status and progress
 * events that subclasses raise through the protected On methods.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using Common.Core;

namespace App.FileSystem
{
	/// <summary>
	/// An abstract class for implementing a Dokan FileSystem.
	/// </summary>
	public abstract class DokanFileSystemBase: Dokan.IDokanOperations
	{

		/// <summary>
		/// Prepended to every incoming file name before it reaches a handler; empty by default,
		/// which leaves names exactly as Dokan passed them.
		/// </summary>
		private string pathPrefix = "";

		protected DokanFileSystemBase()
		{
		}

		/// <summary>
		/// Computed once from Path.GetInvalidFileNameChars and shared by every
		/// ReplaceInvalidFileNameChars call.
		/// </summary>
		private static char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
		public string PathPrefix
		{
			get
			{
				return pathPrefix;
			}

			set
			{
				pathPrefix = value;
			}
		}

		/// <summary>
		/// Plain concatenation with no separator inserted, so any separator between the two parts
		/// must already be in one of them: prefix "D:\\store" and path "\\a.txt" give
		/// "D:\\store\\a.txt".
		/// </summary>
		protected string AppendPathPrefix(string path)
		{
			return pathPrefix + path;
		}

		/// <summary>
		/// Reverses AppendPathPrefix, matching the prefix case-insensitively: with prefix
		/// "D:\\store", "d:\\STORE\\a.txt" becomes "\\a.txt". A path that does not start with the
		/// prefix comes back unchanged, and an empty prefix removes nothing.
		/// </summary>
		protected string StripPathPrefix(string path)
		{
			// Null or empty paths are not compared; they get a fixed entry from the string table
			// instead.
			if (string.IsNullOrEmpty(path))
			{
				return StringTable.GetString(1);
			}

			if (path.StartsWith(pathPrefix, StringComparison.OrdinalIgnoreCase))
			{
				return path.Remove(0, pathPrefix.Length);
			}

			return path;
		}

		public bool HasPathPrefix
		{
			get
			{
				return !string.IsNullOrEmpty(pathPrefix);
			}
		}

		public const string PathSeparator = "\\";

		/// <summary>
		/// Backing field; assigning through the property also raises CapacityChanged.
		/// </summary>
		private ulong capacity;
		public ulong Capacity
		{
			get
			{
				return capacity;
			}

			// Fires CapacityChanged on every assignment, including when the new value equals the
			// old one.
			protected set
			{
				capacity = value;
				OnCapacityChanged(capacity);
			}
		}

		/// <summary>
		/// Makes one full Replace pass per invalid character, so on Windows "a:b?c" becomes
		/// "a_b_c".
		/// </summary>
		public static string ReplaceInvalidFileNameChars(string fileName, char replacement = '_')
		{
			string result = fileName;
			for(int i = 0; i < invalidFileNameChars.Length; i++)
			{
				result = result.Replace(invalidFileNameChars[i], replacement);
			}

			return result;
		}

		/// <summary>
		/// In milliseconds; a configured Timeout equal to this value makes TryResetTimeout skip the
		/// Dokan call entirely.
		/// </summary>
		public const uint DefaultTimeout = 60000u;

		/// <summary>
		/// Read on every operation through TryResetTimeout, so a change takes effect on the next
		/// call.
		/// </summary>
		private uint timeout = DefaultTimeout;
		public uint Timeout
		{
			get
			{
				return timeout;
			}

			set
			{
				timeout = value;
			}
		}

		/// <summary>
		/// Returns true without calling Dokan when there is no request or no DokanFileInfo;
		/// otherwise returns whatever DokanResetTimeout reports.
		/// </summary>
		public static bool ResetTimeout(uint milliseconds, RequestBase request)
		{
			if (request == null || request.Info == null)
			{
				return true;
			}

			return Dokan.DokanNet.DokanResetTimeout(milliseconds, request.Info);
		}

		/// <summary>
		/// Only a non-default timeout is pushed to Dokan: with Timeout set to 120000 this calls
		/// DokanResetTimeout(120000, info), while the default 60000 makes no call and yields true.
		/// </summary>
		private bool TryResetTimeout(RequestBase request)
		{
			bool reset;
			if (timeout == DefaultTimeout)
			{
				reset = true;
			}
			else
			{
				reset = ResetTimeout(timeout, request);
			}

			return reset;
		}


		/// <summary>
		/// Every operation below follows this pattern: build the request, prefix the name, reset
		/// the timeout before the handler runs so a slow handler already has the extended window,
		/// then return the handler result's Evaluate value as the Dokan status.
		/// </summary>
		public int CreateFile(
			string filename,
			FileAccess access,
			FileShare share,
			FileMode mode,
			FileOptions options,
			Dokan.DokanFileInfo info)
		{
			var request = new OpenRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Access = access;
			request.Share = share;
			request.Mode = mode;
			request.Options = options;
			request.Info = info;
			TryResetTimeout(request);
			return HandleCreateFile(request).Evaluate();
		}

		/// <summary>
		/// Receives the already prefixed name; the returned check's Evaluate value becomes
		/// CreateFile's return code.
		/// </summary>
		protected abstract QuadFlagCheck HandleCreateFile(OpenRequest request);

		public int OpenDirectory(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new OpenDirectoryRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleOpenDirectory(request).Evaluate();
		}
		protected abstract ExistsCheck HandleOpenDirectory(OpenDirectoryRequest request);

		public int CreateDirectory(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new CreateDirectoryRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleCreateDirectory(request).Evaluate();
		}
		protected abstract LockedCheck HandleCreateDirectory(CreateDirectoryRequest request);

		public int Cleanup(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new CleanupRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleCleanup(request).Evaluate();
		}
		protected abstract BasicCheck HandleCleanup(CleanupRequest request);

		public int CloseFile(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new CloseFileRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleCloseFile(request).Evaluate();
		}
		protected abstract DeniedCheck HandleCloseFile(CloseFileRequest request);


		public int ReadFile(
			string filename,
			byte[] buffer,
			ref uint readBytes,
			long offset,
			Dokan.DokanFileInfo info)
		{
			var request = new ReadFileRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Buffer = buffer;
			request.ReadBytes = readBytes;
			request.Offset = offset;
			request.Info = info;
			TryResetTimeout(request);
			// The handler reports the byte count through request.ReadBytes, which is copied back
			// to the ref parameter before Evaluate runs, whatever the result says.
			var result = HandleReadFile(request);
			readBytes = request.ReadBytes;
			return result.Evaluate();
		}
		protected abstract FlagPairCheck HandleReadFile(ReadFileRequest request);

		public int WriteFile(
			string filename,
			byte[] buffer,
			ref uint writtenBytes,
			long offset,
			Dokan.DokanFileInfo info)
		{
			var request = new WriteFileRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Buffer = buffer;
			request.WrittenBytes = writtenBytes;
			request.Offset = offset;
			request.Info = info;
			TryResetTimeout(request);
			// As with reads, the handler's request.WrittenBytes is copied back to the caller
			// unconditionally before the status is evaluated.
			var result = HandleWriteFile(request);
			writtenBytes = request.WrittenBytes;
			return result.Evaluate();
		}
		protected abstract ActiveFlagPairCheck HandleWriteFile(WriteFileRequest request);

		public int FlushFileBuffers(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new FlushFileBuffersRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleFlushFileBuffers(request).Evaluate();
		}
		protected abstract SecondFlagCheck HandleFlushFileBuffers(FlushFileBuffersRequest request);

		public int GetFileInformation(
			string filename,
			ref Dokan.FileInformation fileinfo,
			Dokan.DokanFileInfo info)
		{
			var request = new FileInfoArgs();
			request.FileName = AppendPathPrefix(filename);
			// The incoming FileInformation is handed to the handler as a starting value, and
			// whatever the handler leaves in request.FileInfo is copied back.
			request.FileInfo = fileinfo;
			request.Info = info;
			TryResetTimeout(request);
			var result = HandleGetFileInformation(request);
			fileinfo = request.FileInfo;
			return result.Evaluate();
		}
		protected abstract NegatedPairCheck HandleGetFileInformation(FileInfoArgs request);

		public int FindFiles(
			string filename,
			ArrayList files,
			Dokan.DokanFileInfo info)
		{
			var request = new FindFilesRequest();
			request.FileName = AppendPathPrefix(filename);
			// Each call gets a fresh typed list for the handler to fill; Dokan's ArrayList is only
			// touched after the handler returns.
			request.Files = new System.Collections.Generic.List<Dokan.FileInformation>();
			request.Info = info;
			TryResetTimeout(request);
			var result = HandleFindFiles(request);
			// If the handler set Files to null, nothing is added to Dokan's list and the status
			// still comes from the result.
			if (request.Files != null)
			{
				files.AddRange(request.Files);
			}

			return result.Evaluate();
		}
		protected abstract SecondFlagStrictCheck HandleFindFiles(FindFilesRequest request);

		public int SetFileAttributes(
			string filename,
			FileAttributes attr,
			Dokan.DokanFileInfo info)
		{
			var request = new AttributesArgs();
			request.FileName = AppendPathPrefix(filename);
			request.Attributes = attr;
			request.Info = info;
			TryResetTimeout(request);
			return HandleSetFileAttributes(request).Evaluate();
		}
		protected abstract SpareCheck HandleSetFileAttributes(AttributesArgs request);
		public int SetFileTime(
			string filename,
			DateTime ctime,
			DateTime atime,
			DateTime mtime,
			Dokan.DokanFileInfo info)
		{
			var request = new FileTimesArgs();
			request.FileName = AppendPathPrefix(filename);
			request.CreationTime = ctime;
			request.LastAccessTime = atime;
			request.LastWriteTime = mtime;
			request.Info = info;
			TryResetTimeout(request);
			return HandleSetFileTime(request).Evaluate();
		}
		protected abstract IdleCheck HandleSetFileTime(FileTimesArgs request);

		public int DeleteFile(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new DeleteFileRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleDeleteFile(request).Evaluate();
		}
		protected abstract WriteFlagCheck HandleDeleteFile(DeleteFileRequest request);

		public int DeleteDirectory(
			string filename,
			Dokan.DokanFileInfo info)
		{
			var request = new DeleteDirectoryRequest();
			request.FileName = AppendPathPrefix(filename);
			request.Info = info;
			TryResetTimeout(request);
			return HandleDeleteDirectory(request).Evaluate();
		}
		protected abstract ReadFlagCheck HandleDeleteDirectory(DeleteDirectoryRequest request);

		public int MoveFile(
			string filename,
			string newname,
			bool replace,
			Dokan.DokanFileInfo info)
		{
			var request = new RenameArgs();
			request.FileName = AppendPathPrefix(filename);
			// Both source and destination get the prefix so the handler sees both names in the
			// same path space.
			request.NewName = AppendPathPrefix(newname);
			request.Replace = replace;
			request.Info = info;
			TryResetTimeout(request);
			return HandleMoveFile(request).Evaluate();
		}
		protected abstract OrderedFlagCheck HandleMoveFile(RenameArgs request);

		public int SetEndOfFile(
			string filename,
			long length,
			Dokan.DokanFileInfo info)
		{
			var request = new ResizeArgs();
			request.FileName = AppendPathPrefix(filename);
			request.Length = length;
			request.Info = info;
			TryResetTimeout(request);
			return HandleSetEndOfFile(request).Evaluate();
		}
		protected abstract SharedFlagPairCheck HandleSetEndOfFile(ResizeArgs request);

		public int SetAllocationSize(
			string filename,
			long length,
			Dokan.DokanFileInfo info)
		{
			var request = new SetLengthArgs();
			request.FileName = AppendPathPrefix(filename);
			request.Length = length;
			request.Info = info;
			TryResetTimeout(request);
			return HandleSetAllocationSize(request).Evaluate();
		}
		protected abstract NoOpCheck HandleSetAllocationSize(SetLengthArgs request);

		public int LockFile(
			string filename,
			long offset,
			long length,
			Dokan.DokanFileInfo info)
		{
			var request = new RangeArgs();
			request.FileName = AppendPathPrefix(filename);
			request.Offset = offset;
			request.Length = length;
			request.Info = info;
			TryResetTimeout(request);
			return HandleLockFile(request).Evaluate();
		}
		protected abstract TraceCheck HandleLockFile(RangeArgs request);

		public int UnlockFile(
			string filename,
			long offset,
			long length,
			Dokan.DokanFileInfo info)
		{
			var request = new UnlockArgs();
			request.FileName = AppendPathPrefix(filename);
			request.Offset = offset;
			request.Length = length;
			request.Info = info;
			TryResetTimeout(request);
			return HandleUnlockFile(request).Evaluate();
		}
		protected abstract ProbeCheck HandleUnlockFile(UnlockArgs request);

		public int GetDiskFreeSpace(
			ref ulong freeBytesAvailable,
			ref ulong totalBytes,
			ref ulong totalFreeBytes,
			Dokan.DokanFileInfo info)
		{
			var request = new DriveSpaceInfo();
			// The three ref values go in as starting values that the handler may overwrite.
			request.FreeBytesAvailable = freeBytesAvailable;
			request.TotalBytes = totalBytes;
			request.TotalFreeBytes = totalFreeBytes;
			request.Info = info;
			TryResetTimeout(request);
			var result = HandleGetDiskFreeSpace(request);
			freeBytesAvailable = request.FreeBytesAvailable;
			totalBytes = request.TotalBytes;
			totalFreeBytes = request.TotalFreeBytes;
			// Raised after the copies back, so subscribers see the handler's final values; the
			// event order is total, total free, free available, unlike this method's parameter
			// order.
			OnDiskSpaceChanged(totalBytes, totalFreeBytes, freeBytesAvailable);
			return result.Evaluate();
		}
		protected abstract FallbackCheck HandleGetDiskFreeSpace(DriveSpaceInfo request);

		public int Unmount(Dokan.DokanFileInfo info)
		{
			var request = new UnmountRequest();
			request.Info = info;
			TryResetTimeout(request);
			return HandleUnmount(request).Evaluate();
		}
		protected abstract PassCheck HandleUnmount(UnmountRequest request);


		/// <summary>
		/// Called without Dokan file info, so no timeout reset is attempted and handlers must not
		/// rely on Info here.
		/// </summary>
		public int Mounting()
		{
			var request = new MountingRequest();
			request.Info = null;
			return HandleMounting(request).Evaluate();
		}
		protected abstract ReadOnlyCheck HandleMounting(MountingRequest request);




		#region DiskSpaceChanged

		/// <summary>
		/// Raised on GetDiskFreeSpace
		/// </summary>
		public event Common.Core.Action<ulong, ulong, ulong> DiskSpaceChanged;

		/// <summary>
		/// Trigger the event
		/// </summary>
		/// <param name="totalBytes"></param>
		/// <param name="totalFreeBytes"></param>
		/// <param name="freeBytesAvailable"></param>
		protected void OnDiskSpaceChanged(ulong totalBytes, ulong totalFreeBytes, ulong freeBytesAvailable)
		{
			// Each On method below raises its event only when a subscriber is attached; with none,
			// raising is a no-op.
			if (DiskSpaceChanged != null)
			{
				DiskSpaceChanged(totalBytes, totalFreeBytes, freeBytesAvailable);
			}
		}
		#endregion

		#region CapacityChanged

		/// <summary>
		/// Raised from the Capacity setter with the value just stored.
		/// </summary>
		public event System.Action<ulong> CapacityChanged;

		protected void OnCapacityChanged(ulong newCapacity)
		{
			if (CapacityChanged != null)
			{
				CapacityChanged(newCapacity);
			}
		}
		#endregion

		#region MessageLogged
		/// <summary>
		/// Subclasses raise this through OnMessageLogged; the operations in this class never raise
		/// it themselves.
		/// </summary>
		public event Common.Core.Action<string, object> MessageLogged;

		protected void OnMessageLogged(string message, object arg)
		{
			if (MessageLogged != null)
			{
				MessageLogged(message, arg);
			}
		}
		#endregion
		#region DetailedLogged
		public event Common.Core.Action<string, object, object> DetailedLogged;


		protected void OnDetailedLogged(string message, object arg, object detail)
		{
			if (DetailedLogged != null)
			{
				DetailedLogged(message, arg, detail);
			}
		}
		#endregion
		#region StatusReported
		public event Common.Core.Action<string, object> StatusReported;

		protected void OnStatusReported(string message, object arg)
		{
			if (StatusReported != null)
			{
				StatusReported(message, arg);
			}
		}
		#endregion

		#region StatusDetailReported
		public event Common.Core.Action<string, object, object> StatusDetailReported;

		protected void OnStatusDetailReported(string message, object arg, object detail)
		{
			if (StatusDetailReported != null)
			{
				StatusDetailReported(message, arg, detail);
			}
		}
		#endregion

		#region ProgressReported
		public event Common.Core.Action<string, int, object> ProgressReported;
		/// <summary>
		/// The progress value is passed through unchanged; no range is enforced here.
		/// </summary>
		protected void OnProgressReported(string message, int progress, object arg)
		{
			if (ProgressReported != null)
			{
				ProgressReported(message, progress, arg);
			}
		}

		#endregion


	}
}
