#pragma warning disable 1591

namespace App.FileSystem
{

    /// <summary>
    /// File system that keeps the streams of newly created files open and shares them between handles.
    /// </summary>
    public abstract class CachedFileSystem : ArchiveFileSystem {
        /// <summary>
        /// A dictionary of paths to all open streams.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, CachedFileSystem.StreamHandle> OpenStreams = new System.Collections.Generic.Dictionary<string, CachedFileSystem.StreamHandle>(new Common.Core.Comparison.EqualityComparers.CaseInsensitiveStringEqualityComparer());
        /// <summary>
        /// OpenStreams compares keys without regard to case, so names that differ only in case
        /// share one stream.
        /// </summary>
        public CachedFileSystem(IArchiveSource backend, string
                rootPath, System.Collections.Generic.IEnumerable<FileOperationFactory>
                factories)
            : base(backend, rootPath, factories) {
        }
        public CachedFileSystem(IArchiveSource backend, string
                rootPath, FileOperationFactory factory)
            : base(backend, rootPath, factory) {
        }
        /// <summary>
        /// Creates or opens a file whose stream is kept open by this instance.
        /// </summary>
        protected QuadFlagCheck OpenFile(OpenRequest
                request) {
            var logMessage =
                    StringTable.GetString(1190) +
                    request.FileName +
                    StringTable.GetString(131) +
                    request.Mode +
                    StringTable.GetString(170) +
                    request.Access +
                    StringTable.GetString(173) +
                    System.Threading.Thread.CurrentThread.ManagedThreadId;
            Common.Core.Logging.Logger.DebugLog(logMessage);
            var archivePath =
                    ArchiveFileSystem.ToArchivePath(AppendPathPrefix(StringTable.GetString(1)));
            var reader = ResolveArchive(archivePath,
                    out archivePath);
            QuadFlagCheck result;
            // When no archive can be resolved, nothing is opened, and the request is answered with
            // IsEnabled.
            if (reader != null) {
                // One lock guards every lookup, the count change and the add or remove, so that an
                // open and a release of the same name cannot interleave.
                lock (OpenStreams) {
                    var mode = request.Mode;
                    CachedFileSystem.StreamHandle handle;
                    if (!OpenStreams.TryGetValue(request.FileName, out
                            handle)) {
                        // With no open entry, only modes that may create a file make a new stream;
                        // Open and Truncate on an unknown name are refused with ModeFlag.
                        if (mode == System.IO.FileMode.Create ||
                                mode == System.IO.FileMode.CreateNew ||
                                mode == System.IO.FileMode.OpenOrCreate) {
                            request.Info.IsDirectory = false;
                            var stream = new ManagedFileStream(reader,
                                    ArchiveFileSystem.ToArchivePath(request.FileName),
                                    request.Share, true, true);
                            handle = new
                                    CachedFileSystem.StreamHandle(stream);
                            // The entry is added while the lock is held, so a second create of the
                            // same name sees this handle and shares the stream instead of making
                            // another.
                            OpenStreams[request.FileName] = handle;
                            request.Info.Context = stream;
                            result = new QuadFlagCheck();
                            // Saving runs on its own thread and may begin before this method
                            // returns and before the caller uses the handle.
                            ScheduleFlush(request.FileName, stream);
                        }
                        else {
                            result = new QuadFlagCheck {
                                ModeFlag = true
                            };
                        }
                    }
                    else if (mode != System.IO.FileMode.CreateNew) {
                        request.Info.IsDirectory = false;
                        request.Info.Context = handle.Stream;
                        // Each extra handle raises the count by one, and each release lowers it by
                        // one again, so the stream stays open until the last handle goes.
                        handle.IncrementCount();
                        result = new QuadFlagCheck();
                    }
                    else {
                        result = new QuadFlagCheck {
                            DeleteFlag = true
                        };
                    }
                }
            }
            else {
                result = new QuadFlagCheck {
                    IsEnabled = true
                };
            }
            object[] logParts = {
                logMessage,
                StringTable.GetString(194),
                result.Evaluate(),
                request.Info.Context == null
                    ? ""
                    : StringTable.GetString(215) +
                    request.Info.Context.GetHashCode()
            };
            Common.Core.Logging.Logger.DebugLog(string.Concat(logParts));
            return result;
        }
        /// <summary>
        /// Fills in the information of a file whose stream is kept open by this instance.
        /// </summary>
        protected NegatedPairCheck GetFileInformation2(FileInfoArgs request) {
            NegatedPairCheck result;
            lock (OpenStreams)
            {
                CachedFileSystem.StreamHandle handle;
                if (OpenStreams.TryGetValue(request.FileName, out handle)) {
                    var fileName = System.IO.Path.GetFileName(request.FileName);
                    // A request for that name keeps the name as it stands instead of the result of
                    // Path.GetFileName.
                    if (request.FileName == StringTable.GetString(1))
                        fileName = StringTable.GetString(1);
                    request.FileInfo.FileName = fileName;
                    request.FileInfo.Attributes = System.IO.FileAttributes.Normal;
                    // There is no stored time for a stream kept open, so all three times report
                    // the current time on every call.
                    request.FileInfo.CreationTime = request.FileInfo.LastAccessTime =
                            request.FileInfo.LastWriteTime = System.DateTime.Now;
                    // The length is read from the live stream, so it grows as data is written to
                    // the open file.
                    request.FileInfo.Length = ((ArchiveStream)handle.Stream).GetLength();
                    result = new NegatedPairCheck();
                }
                else {
                    // Names not held open report SecondFlag, so the caller can look them up
                    // elsewhere.
                    result = new NegatedPairCheck {
                        SecondFlag = true
                    };
                }
            }
            return result;
        }
        /// <summary>
        /// Releases a handle of a file kept open by this instance; closes the stream when no handle is left.
        /// </summary>
        protected override DeniedCheck OnCloseFile(CloseFileRequest
                request) {
            DeniedCheck result = null;
            var found = false;
            lock (OpenStreams)
            {
                CachedFileSystem.StreamHandle handle;
                if (OpenStreams.TryGetValue(request.FileName, out
                        handle)) {
                    found = true;
                    // Only the handle that brings the count to zero removes the entry and starts
                    // closing, so every open that incremented the count must be matched by one
                    // release before the stream is closed.
                    if (handle.DecrementCount() <= 0) {
                        OpenStreams.Remove(request.FileName);
                        ScheduleClose(request.FileName, handle.Stream);
                    }
                    result = new DeniedCheck();
                }
            }
            // Paths not held in OpenStreams fall through to the base class, so releasing a file
            // this instance never created is handled there rather than being ignored.
            if (!found)
                result = base.OnCloseFile(request);
            return result;
        }
        /// <summary>
        /// Adds the files kept open by this instance to the listing of their directory.
        /// </summary>
        /// <param name="request">The directory to list.</param>
        protected void FindFiles2(FindFilesRequest request)
        {
            lock (OpenStreams)
            {
                foreach (var entry in OpenStreams) {
                    // Only entries whose parent directory matches the requested one, ignoring
                    // case, are added to the listing.
                    if (!string.Equals(System.IO.Path.GetDirectoryName(entry.Key),
                            request.FileName, System.StringComparison.OrdinalIgnoreCase))
                        continue;
                    var information = new Dokan.FileInformation();
                    information.FileName = System.IO.Path.GetFileName(entry.Key);
                    information.Attributes = System.IO.FileAttributes.Normal;
                    information.CreationTime = information.LastAccessTime =
                            information.LastWriteTime = System.DateTime.Now;
                    // Every entry must be an ArchiveStream; the cast throws for any other stream
                    // kind.
                    information.Length =
                            ((ArchiveStream)entry.Value.Stream)
                            .GetLength();
                    request.Files.Add(information);
                }
            }
        }
        /// <summary>
        /// Reports on a background thread that the stream of a created file is to be saved.
        /// </summary>
        /// <param name="fileName">The filename.</param>
        /// <param name="stream">The stream of the file.</param>
        protected void ScheduleFlush(string fileName, ManagedFileStream stream) {
            // Each call starts a new background thread, which will not keep the process alive when
            // it exits, so a save that is still running can be cut off.
            new System.Threading.Thread((System.Threading.ThreadStart)delegate {
                OnProgressReported(fileName, 1, stream);
            }) {
                IsBackground = true
            }.Start();
        }
        /// <summary>
        /// Reports on a background thread that the stream of a released file is to be closed.
        /// </summary>
        /// <param name="fileName">The filename.</param>
        /// <param name="stream">The stream of the file.</param>
        protected void ScheduleClose(string fileName, ManagedFileStream stream) {
            new System.Threading.Thread((System.Threading.ThreadStart)delegate {
                // The code 2 marks a close, against 1 for a save, in the same progress report.
                OnProgressReported(fileName, 2, stream);
            }) {
                IsBackground = true
            }.Start();
        }
        /// <summary>
        /// Provides convenient ref-int counter.
        /// </summary>
        protected sealed class StreamHandle {
            /// <summary>
            /// Updated without locking of its own, the count relies on callers holding the lock on
            /// OpenStreams.
            /// </summary>
            private readonly ManagedFileStream stream;
            private int referenceCount;
            /// <summary>
            /// Initializes a new instance of the <see cref="T:App.FileSystem.CachedFileSystem.StreamHandle" />
            /// initialized with 1.
            /// </summary>
            /// <param name="stream">The stream that can be mentioned in this object.</param>
            public StreamHandle(ManagedFileStream stream) {
                // The count starts at one for the handle that created the stream.
                referenceCount = 1;
                this.stream = stream;
            }
            /// <summary>
            /// Gets the stream.
            /// </summary>
            public ManagedFileStream Stream {
                get { return stream; }
            }
            /// <summary>
            /// Gets the counter value.
            /// </summary>
            public int ReferenceCount {
                get { return referenceCount; }
            }
            /// <summary>
            /// Increments the <see cref="P:App.FileSystem.CachedFileSystem.StreamHandle.ReferenceCount" />.
            /// </summary>
            /// <returns>Incremented value.</returns>
            public int IncrementCount() {
                return referenceCount += 1;
            }
            /// <summary>
            /// Decrements the <see cref="P:App.FileSystem.CachedFileSystem.StreamHandle.ReferenceCount" />.
            /// </summary>
            /// <returns>Decremented value.</returns>
            public int DecrementCount() {
                return referenceCount -= 1;
            }
        }
    }
}
