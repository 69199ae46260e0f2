/*
 * Defines the request objects that the operation factory takes: a base holding a Dokan file-info
 * context, a subclass adding a file name, and sealed per-operation types, of which OpenRequest and
 * FindFilesRequest carry extra data. Every member is a plain get/set property with no validation,
 * so each value starts at its default (null references, zero enums) until a caller assigns it.
 */
using System.Collections.Generic;
using Dokan;

namespace App.FileSystem
{
    public abstract class RequestBase
    {
        /// <summary>
        /// Null until Info is assigned; the setter performs no check.
        /// </summary>
        private Dokan.DokanFileInfo info;

        protected RequestBase()
        {
        }

        public Dokan.DokanFileInfo Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }
    }

    public abstract class FileRequest : RequestBase
    {
        /// <summary>
        /// Null until set; empty or relative names are stored exactly as given.
        /// </summary>
        private string fileName;

        protected FileRequest()
        {
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }
    }
    /// <summary>
    /// Adds nothing to FileRequest; its distinct type is what lets the compiler match it to the one
    /// factory method that takes a CleanupRequest.
    /// </summary>
    public sealed class CleanupRequest : FileRequest
    {
        public CleanupRequest()
        {
        }
    }
    public sealed class CloseFileRequest : FileRequest
    {
        public CloseFileRequest()
        {
        }
    }
    public sealed class CreateDirectoryRequest : FileRequest
    {
        public CreateDirectoryRequest()
        {
        }
    }
    public sealed class OpenRequest : FileRequest
    {
        /// <summary>
        /// These four fields start at zero: for FileShare and FileOptions that is None, while
        /// FileAccess and FileMode have no member with value 0, so an open request whose Access or
        /// Mode is never set holds an undefined value.
        /// </summary>
        private System.IO.FileAccess access;
        private System.IO.FileShare share;
        private System.IO.FileMode mode;
        private System.IO.FileOptions options;

        public OpenRequest()
        {
        }

        public System.IO.FileAccess Access
        {
            get
            {
                return access;
            }
            set
            {
                access = value;
            }
        }

        public System.IO.FileShare Share
        {
            get
            {
                return share;
            }
            set
            {
                share = value;
            }
        }

        public System.IO.FileMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }

        public System.IO.FileOptions Options
        {
            get
            {
                return options;
            }
            set
            {
                options = value;
            }
        }
    }
    public sealed class DeleteDirectoryRequest : FileRequest
    {
        public DeleteDirectoryRequest()
        {
        }
    }
    public sealed class DeleteFileRequest : FileRequest
    {
        public DeleteFileRequest()
        {
        }
    }
    public sealed class FindFilesRequest : FileRequest
    {
        /// <summary>
        /// Null until a caller assigns a list; the getter returns that same list, so items added
        /// through it are visible to every holder of this request.
        /// </summary>
        private System.Collections.Generic.List<Dokan.FileInformation> files;

        public FindFilesRequest()
        {
        }

        public System.Collections.Generic.List<Dokan.FileInformation> Files
        {
            get
            {
                return files;
            }
            set
            {
                files = value;
            }
        }
    }
    public sealed class FlushFileBuffersRequest : FileRequest
    {
        public FlushFileBuffersRequest()
        {
        }
    }
}
