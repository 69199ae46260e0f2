/*
 * Presents a flat view of a loaded FileTree on a Dokan drive: only the root and names directly
 * under it are served, and deeper paths are rejected. When a tree is loaded at mount, create,
 * info, listing, write, resize, close and delete requests for a first-level name are matched to a
 * StoreEntry by MountedName. They are served either by redirecting to the entry's source path
 * through the base class or by wrapping its cached stream with an archive reader. Writes and
 * resizes mark entries modified and record their size, and closing a changed file or deleting one
 * starts a background BeginReadFromStream transfer, tracked in mCancelatingFiles until
 * OnTransferFinished removes it. Unmount cancels and awaits all tracked transfers before detaching
 * the backend, and with no tree most handlers defer to the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dokan;
using Common.Core.Logging;
using System.Threading;
using Common.Core.Synchronization;


namespace App.FileSystem
{
    /// <summary>
    /// Most overrides run their own logic only when mMountedFolder was loaded at mount; otherwise
    /// they behave as the CachedFileSystem base does. Each handler logs the managed thread id, and
    /// the one shared map of running transfers is always touched under its own lock.
    /// </summary>
    public sealed class ProxyFileSystem : CachedFileSystem
    {
        /// <summary>
        /// Set only by OnMounting, and only for a writable mount whose backend returned a tree;
        /// while it is null, create, info, listing and delete requests go to the base class, and
        /// write, resize, close and free-space handlers skip their extra steps.
        /// </summary>
        private FileTree mMountedFolder;

        /// <summary>
        /// Entries whose DeletedMarker is in this list are treated as absent by the close, write,
        /// resize, info, listing and delete handlers; OnCreateFile does not consult it.
        /// </summary>
        private List<DeletedEntry> mDeletedEntries = new List<DeletedEntry>();

        /// <summary>
        /// Holds at most one CancelationObject per entry with a running transfer. Entries are added
        /// in OnCloseFile and OnDeleteFile, removed in OnTransferFinished and copied in OnUnmount,
        /// each time under a lock on this dictionary.
        /// </summary>
        private Dictionary<StoreEntry, CancelationObject> mCancelatingFiles = new Dictionary<StoreEntry, CancelationObject>();

        //----------------------------------------------------------------------

        public ProxyFileSystem(IArchiveSource aBackend, string aRootPath, IEnumerable<FileOperationFactory> aFactories)
            : base(aBackend, aRootPath, aFactories)
        {
        }

        /// <summary>
        /// Both constructors only forward to the base class; this one takes a single factory
        /// instead of a sequence.
        /// </summary>
        public ProxyFileSystem(IArchiveSource aBackend, string aRootPath, FileOperationFactory aFactory)
            : base(aBackend, aRootPath, aFactory)
        {
        }

        //----------------------------------------------------------------------

        // Проверяет, запрошен ли доступ к тому, или к любой папке
        public static bool TryGetFirstSegment(string aFileName, out string aFirstPathPart)
        {
            // Returns true only for the root or a single name. For "\" it trims to "", yields no
            // parts, sets null and returns true. For "\a.txt\" it yields "a.txt" and true. For
            // "\dir\a.txt" it yields "dir" but returns false. A null name gives null and false.
            if (aFileName != null)
            {
                // Trimming both ends keeps leading and trailing separators from producing empty
                // segments.
                string trimmedName = aFileName.Trim(Path.DirectorySeparatorChar);
                // The explicit empty case matters because "".Split would return one empty string,
                // which would make the root look like a file named "" rather than giving a null
                // first part.
                string[] fileParts = trimmedName.Length == 0 ? new string[0] : trimmedName.Split(Path.DirectorySeparatorChar);

                aFirstPathPart = fileParts.Length > 0 ? fileParts[0] : null;
                // The first segment is still reported for deeper paths, but callers treat false as
                // not servable.
                return fileParts.Length <= 1;
            }
            aFirstPathPart = null;
            return false;
        }

        //----------------------------------------------------------------------
        protected override QuadFlagCheck OnCreateFile(OpenRequest aRequest)
        {
            // Without a loaded tree the request is handled entirely by the base class, with no
            // logging here.
            if (mMountedFolder == null)
                return base.OnCreateFile(aRequest);
            Logger.DebugLog("OnCreateFile [" + aRequest.FileName + ", Mode=" + aRequest.Mode + ", Access=" + aRequest.Access + "] Thread: " + Thread.CurrentThread.ManagedThreadId);
            string firstPathPart;
            // A path with more than one segment skips all of this and gets the ModeFlag result at
            // the end.
            if (TryGetFirstSegment(aRequest.FileName, out firstPathPart))
            {
                // На случай открытия главной директории диска (например, в Проводнике)
                if (firstPathPart == null)
                {
                    // The root is reported as a directory with no context, so later calls on it
                    // carry no stream.
                    aRequest.Info.IsDirectory = true;
                    aRequest.Info.Context = null;

                    return new QuadFlagCheck();
                }

                // The lookup below matches MountedName case-insensitively and ignores directory
                // entries, so "A.TXT" and "a.txt" reach the same entry.
                FileMode mode = aRequest.Mode;
                // Файл запрашивается по относительному пути
                StoreEntry mountedObject = mMountedFolder.GetHead(mObj => string.Equals(mObj.MountedName, firstPathPart, StringComparison.OrdinalIgnoreCase) && !mObj.IsDirectory);

                // An existing entry can only be opened with Open or OpenOrCreate; Create,
                // CreateNew, Truncate and Append on it get the IsEnabled result.
                if (mountedObject != null)
                {
                    if (mode == FileMode.Open || mode == FileMode.OpenOrCreate)
                    {
                        // Only plain Read access is allowed. A read-only entry is not opened when
                        // DeleteOnClose is requested.
                        if (aRequest.Access == FileAccess.Read &&
                            (!mountedObject.IsReadOnly || (aRequest.Options & FileOptions.DeleteOnClose) == 0))
                        {
                            // An entry without a cached stream is opened from its source path
                            // through the base class, with the caller's Info, access, mode, share
                            // and options and only the file name replaced by the native form of
                            // SourcePath.
                            Stream cachedStream = mountedObject.CachedStream;
                            if (cachedStream == null)
                            {
                                OpenRequest fileArgs = new OpenRequest();
                                fileArgs.Info = aRequest.Info;
                                fileArgs.Access = aRequest.Access;
                                fileArgs.FileName = ArchiveFileSystem.ToNativePath(mountedObject.SourcePath);
                                fileArgs.Mode = mode;
                                fileArgs.Share = aRequest.Share;
                                fileArgs.Options = aRequest.Options;

                                return base.OnCreateFile(fileArgs);
                            }
                            else
                            {
                                ArchiveReader reader;
                                string fileName;
                                // With a cached stream, the archive is resolved from
                                // StringTable.Get(19) plus the name, and the cached stream is
                                // wrapped in a context with FileShare.ReadWrite and the flags
                                // after it set to true and false, unlike the pending branch, which
                                // derives those two flags from the requested access.
                                if ((reader = ResolveArchive(StringTable.Get(19) + firstPathPart, out fileName)) != null)
                                {
                                    aRequest.Info.IsDirectory = false;
                                    FileStreamContext rFileArgs = new FileStreamContext(
                                        reader,
                                        cachedStream,
                                        mountedObject.SourcePath,
                                        FileShare.ReadWrite,
                                        true,
                                        false,
                                        true);

                                    aRequest.Info.Context = rFileArgs;
                                    // The new context and the caller's options are passed to
                                    // RegisterDeleteOnClose before success is returned.
                                    RegisterDeleteOnClose(rFileArgs, aRequest.Options);

                                    return new QuadFlagCheck();
                                }
                                else
                                {
                                    // If no archive reader resolves, the open is answered with
                                    // IsEnabled instead of falling back to the source path.
                                    return new QuadFlagCheck() { IsEnabled = true };
                                }
                            }
                        }
                        else
                        {
                            // Any access other than plain Read, or a DeleteOnClose request on a
                            // read-only entry, ends here.
                            return new QuadFlagCheck() { IsEnabled = true };
                        }
                    }
                    else
                    {
                        return new QuadFlagCheck() { IsEnabled = true };
                    }
                }
                else if (mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.OpenOrCreate || mode == FileMode.Append)
                {
                    // A name not in the tree may still be a pending entry, looked up with
                    // StoreEntry.FindPending, but only for modes that can create a file: Create,
                    // CreateNew, OpenOrCreate or Append.
                    StoreEntry pendingObject = StoreEntry.FindPending(firstPathPart);
                    if (pendingObject != null)
                    {
                        Stream pendingStream = pendingObject.CachedStream;
                        if (pendingStream == null)
                        {
                            OpenRequest fileArgs = new OpenRequest();
                            fileArgs.Info = aRequest.Info;
                            fileArgs.Access = aRequest.Access;
                            fileArgs.FileName = ArchiveFileSystem.ToNativePath(pendingObject.SourcePath);
                            fileArgs.Mode = mode;
                            fileArgs.Share = aRequest.Share;
                            fileArgs.Options = aRequest.Options;

                            // As in the read branch, an entry without a cached stream is opened
                            // through the base class at its native source path.
                            QuadFlagCheck retVal = base.OnCreateFile(fileArgs);

                            // Удачно создали объект
                            if (retVal.Evaluate() == 0)
                            {
                                // The pending entry joins the tree only when the base open
                                // succeeded, so a failed create leaves the tree unchanged.
                                mMountedFolder.Attach(pendingObject);
                            }

                            return retVal;
                        }
                        else
                        {
                            ArchiveReader reader;
                            string fileName;
                            if ((reader = ResolveArchive(StringTable.Get(19) + firstPathPart, out fileName)) != null)
                            {
                                aRequest.Info.IsDirectory = false;

                                // Read and write flags come from the requested access: Write gives
                                // false and true, Read gives true and false, and ReadWrite gives
                                // true for both.
                                FileStreamContext wFileArgs = new FileStreamContext(
                                    reader,
                                    pendingStream,
                                    pendingObject.SourcePath,
                                    FileShare.ReadWrite,
                                    aRequest.Access == FileAccess.Read || aRequest.Access == FileAccess.ReadWrite,
                                    aRequest.Access == FileAccess.Write || aRequest.Access == FileAccess.ReadWrite,
                                    true);

                                aRequest.Info.Context = wFileArgs;
                                RegisterDeleteOnClose(wFileArgs, aRequest.Options);
                                // The entry joins the tree only after the context is in place; if
                                // the archive cannot be resolved it is not attached.
                                mMountedFolder.Attach(pendingObject);

                                return new QuadFlagCheck();
                            }
                            else
                            {
                                return new QuadFlagCheck() { IsEnabled = true };
                            }
                        }
                    }
                    else
                    {
                        // With no pending entry for the name, the request is passed to OpenFile
                        // unchanged.
                        return OpenFile(aRequest);
                    }
                }
                else
                {
                    // Open and Truncate on a name the tree does not contain also go to OpenFile.
                    return OpenFile(aRequest);
                }
            }
            else
            {
                // Returned for every path deeper than one level.
                return new QuadFlagCheck() { ModeFlag = true };
            }
        }

        //----------------------------------------------------------------------
        protected override ExistsCheck OnOpenDirectory(OpenDirectoryRequest aRequest)
        {
            string firstPathPart;
            // Only the root opens as a directory; every other path, first-level names included,
            // gets a result with IsPresent set.
            if (TryGetFirstSegment(aRequest.FileName, out firstPathPart) && firstPathPart == null)
            {
                aRequest.Info.IsDirectory = true;
                aRequest.Info.Context = null;

                return new ExistsCheck();
            }
            return new ExistsCheck() { IsPresent = true };
        }

        //----------------------------------------------------------------------
        protected override LockedCheck OnCreateDirectory(CreateDirectoryRequest aRequest)
        {
            // Every directory creation gets an IsEnabled result, so nothing is created under the
            // root.
            return new LockedCheck() { IsEnabled = true };
        }

        //----------------------------------------------------------------------
        protected override BasicCheck OnCleanup(CleanupRequest aRequest)
        {
            // Cleanup, read, flush, attribute, time, lock and unlock requests are passed to the
            // base class unchanged.
            return base.OnCleanup(aRequest);
        }

        //----------------------------------------------------------------------
        protected override DeniedCheck OnCloseFile(CloseFileRequest aRequest)
        {
            string logMessage = "OnCleanup [" + aRequest.FileName + "] Thread: " + Thread.CurrentThread.ManagedThreadId;
            Logger.DebugLog(logMessage);

            // The base close runs first; a transfer is considered only if it succeeded and the
            // context was an ArchiveStream that reports IsModified.
            DeniedCheck aRetVal = base.OnCloseFile(aRequest);
            ArchiveStream fileStream;
            if (aRetVal.Evaluate() == 0 &&
                (fileStream = aRequest.Info.Context as ArchiveStream) != null &&
                fileStream.IsModified)
            {
                Logger.Log(logMessage + StringTable.Get(1531), LogMessageLevel.Detail);

                string firstPathPart;
                ArchiveReader reader;
                string readerPath;
                // The reader for the transfer is resolved from StringTable.Get(1), not from the
                // per-name path used when opening.
                if (TryGetFirstSegment(aRequest.FileName, out firstPathPart) &&
                    firstPathPart != null && mMountedFolder != null &&
                    (reader = ResolveArchive(StringTable.Get(1), out readerPath)) != null)
                {
                    // Файл запрашивается по относительному пути
                    StoreEntry mountedObject = mMountedFolder.GetHead(mObj => string.Equals(mObj.MountedName, firstPathPart, StringComparison.OrdinalIgnoreCase) && !mObj.IsDirectory);

                    // The entry must also be live and report HasChanges; a modified stream on an
                    // entry without changes starts nothing.
                    if (mountedObject != null &&
                        !mDeletedEntries.Contains(mountedObject.DeletedMarker) &&
                        mountedObject.HasChanges)
                    {
                        // Checking and adding inside one lock means that two concurrent closes of
                        // the same file start only one transfer. While it runs, further closes
                        // start nothing until OnTransferFinished removes the entry.
                        lock (mCancelatingFiles)
                        {
                            if (!mCancelatingFiles.ContainsKey(mountedObject))
                            {
                                CancelationObject cancelationObj = new CancelationObject();
                                mCancelatingFiles.Add(mountedObject, cancelationObj);
                                Logger.Log(logMessage + StringTable.Get(1552), LogMessageLevel.Detail);

                                mountedObject.BeginReadFromStream(reader, cancelationObj);
                            }
                        }
                    }
                }
            }
            // The base result is returned whether or not a transfer was started.
            return aRetVal;
        }

        //----------------------------------------------------------------------
        protected override FlagPairCheck OnReadFile(ReadFileRequest aRequest)
        {
            return base.OnReadFile(aRequest);
        }

        //----------------------------------------------------------------------
        protected override ActiveFlagPairCheck OnWriteFile(WriteFileRequest aRequest)
        {
            string logMessage = "OnReadFile [" + aRequest.FileName + " Offset=" + aRequest.Offset + ", Access=" + aRequest.Buffer.Length + "] Thread: " + Thread.CurrentThread.ManagedThreadId;
            Logger.Log(logMessage, LogMessageLevel.Detail);

            // The base write runs first; the entry is updated only when it reports success.
            ActiveFlagPairCheck aRetVal = base.OnWriteFile(aRequest);
            if (aRetVal.Evaluate() == 0)
            {
                Logger.Log(logMessage + ". Requesting asyn operation...", LogMessageLevel.Detail);

                string firstPathPart;
                if (TryGetFirstSegment(aRequest.FileName, out firstPathPart) && firstPathPart != null && mMountedFolder != null)
                {
                    StoreEntry rParameters = mMountedFolder.GetHead(mObj => string.Equals(mObj.MountedName, firstPathPart, StringComparison.OrdinalIgnoreCase) && !mObj.IsDirectory);

                    if (rParameters != null && !mDeletedEntries.Contains(rParameters.DeletedMarker))
                    {
                        // Marks the entry modified and sets PreferredSize to the stream's written
                        // length, which is the length that OnGetFileInformation and OnFindFiles
                        // later report for the name.
                        rParameters.MarkModified();
                        ArchiveStream fileBuffer = aRequest.Info.Context as ArchiveStream;
                        if (fileBuffer != null)
                            rParameters.PreferredSize = fileBuffer.GetWrittenLength();
                    }
                }
            }
            else
            {
                // A failed write is only logged; the base result is returned unchanged.
                Logger.Log(logMessage + StringTable.Get(1716), LogMessageLevel.Detail);
            }
            return aRetVal;
        }

        //----------------------------------------------------------------------
        protected override SecondFlagCheck OnFlushFileBuffers(FlushFileBuffersRequest aRequest)
        {
            return base.OnFlushFileBuffers(aRequest);
        }

        //----------------------------------------------------------------------
        protected override NegatedPairCheck OnGetFileInformation(FileInfoArgs aRequest)
        {
            // Without a loaded tree, file information comes entirely from the base class.
            if (mMountedFolder == null)
                return base.OnGetFileInformation(aRequest);
            string firstPathPart;
            if (TryGetFirstSegment(aRequest.FileName, out firstPathPart))
            {
                if (firstPathPart == null)
                {
                    // The root reports StringTable.Get(1) as its name, a Directory attribute, the
                    // tree's modification time for all three timestamps, and the tree's TotalSize
                    // as its length.
                    aRequest.FileInfo.FileName = StringTable.Get(1);
                    aRequest.FileInfo.Attributes = FileAttributes.Directory;
                    aRequest.FileInfo.CreationTime = aRequest.FileInfo.LastAccessTime = aRequest.FileInfo.LastWriteTime = mMountedFolder.DateModifiedDateTime;
                    aRequest.FileInfo.Length = mMountedFolder.TotalSize;
                }
                else
                {
                    // A live entry reports Normal plus ReadOnly when flagged, its
                    // DateModifiedDateTime as creation, access and write time, and PreferredSize
                    // rather than any stream length.
                    StoreEntry rParameters = mMountedFolder.GetHead(mObj => string.Equals(mObj.MountedName, firstPathPart, StringComparison.OrdinalIgnoreCase) && !mObj.IsDirectory);

                    if (rParameters != null && !mDeletedEntries.Contains(rParameters.DeletedMarker))
                    {
                        aRequest.FileInfo.FileName = rParameters.MountedName;
                        aRequest.FileInfo.Attributes = FileAttributes.Normal;
                        if (rParameters.IsReadOnly)
                            aRequest.FileInfo.Attributes |= FileAttributes.ReadOnly;
                        aRequest.FileInfo.CreationTime = aRequest.FileInfo.LastAccessTime = aRequest.FileInfo.LastWriteTime = rParameters.DateModifiedDateTime;
                        aRequest.FileInfo.Length = rParameters.PreferredSize;
                    }
                    else
                        return GetFileInformation2(aRequest);
                }
                return new NegatedPairCheck();
            }
            // Deeper paths get the SecondFlag result.
            return new NegatedPairCheck() { SecondFlag = true };
        }

        //----------------------------------------------------------------------
        protected override SecondFlagStrictCheck OnFindFiles(FindFilesRequest aRequest)
        {
            // Without a loaded tree, listings come entirely from the base class.
            if (mMountedFolder == null)
                return base.OnFindFiles(aRequest);
            string firstPathPart;
            if (TryGetFirstSegment(aRequest.FileName, out firstPathPart))
            {
                if (firstPathPart == null)
                {
                    // Only the root can be listed; each live, non-directory entry is added with
                    // the same attributes, times and length that OnGetFileInformation reports for
                    // it.
                    foreach (StoreEntry mountedObject in mMountedFolder.Entries)
                    {
                        if (!mDeletedEntries.Contains(mountedObject.DeletedMarker) && !mountedObject.IsDirectory)
                        {
                            FileInformation fileInfo = new FileInformation();
                            fileInfo.FileName = mountedObject.MountedName;
                            fileInfo.Attributes = FileAttributes.Normal;
                            if (mountedObject.IsReadOnly)
                                fileInfo.Attributes |= FileAttributes.ReadOnly;
                            fileInfo.CreationTime = fileInfo.LastAccessTime = fileInfo.LastWriteTime = mountedObject.DateModifiedDateTime;
                            fileInfo.Length = mountedObject.PreferredSize;

                            aRequest.Files.Add(fileInfo);
                        }
                    }

                    // FindFiles2 is then called with the same request after the tree entries have
                    // been added.
                    FindFiles2(aRequest);
                    return new SecondFlagStrictCheck();
                }
                // Listing a first-level name gets the same SecondFlag result as a deeper path.
                return new SecondFlagStrictCheck() { SecondFlag = true };
            }
            else
            {
                return new SecondFlagStrictCheck() { SecondFlag = true };
            }
        }

        //----------------------------------------------------------------------
        protected override SpareCheck OnSetFileAttributes(AttributesArgs aRequest)
        {
            return base.OnSetFileAttributes(aRequest);
        }

        //----------------------------------------------------------------------
        protected override IdleCheck OnSetFileTime(FileTimesArgs aRequest)
        {
            return base.OnSetFileTime(aRequest);
        }

        //----------------------------------------------------------------------
        protected override WriteFlagCheck OnDeleteFile(DeleteFileRequest aRequest)
        {
            // Without a loaded tree, deletion is handled entirely by the base class.
            if (mMountedFolder == null)
                return base.OnDeleteFile(aRequest);
            Logger.Log("OnCancelFileOperation [" + aRequest.FileName + "] Thread: " + Thread.CurrentThread.ManagedThreadId, LogMessageLevel.Detail);

            string firstPathPart;
            if (TryGetFirstSegment(aRequest.FileName, out firstPathPart))
            {
                if (firstPathPart != null)
                {
                    // Файл запрашивается по относительному пути
                    StoreEntry mountedObject = mMountedFolder.GetHead(mObj => string.Equals(mObj.MountedName, firstPathPart, StringComparison.OrdinalIgnoreCase) && !mObj.IsDirectory);

                    // Deletion does not remove the entry here. For a live, writable entry it calls
                    // ReportChanges and starts the same tracked transfer as OnCloseFile, and it
                    // reports success only when a new transfer was actually started.
                    if (mountedObject != null && !mDeletedEntries.Contains(mountedObject.DeletedMarker))
                    {
                        if (!mountedObject.IsReadOnly)
                        {
                            ArchiveReader reader;
                            string readerPath;
                            // The archive is resolved before the lock is taken; if it fails, the
                            // delete gets IsEnabled.
                            if ((reader = ResolveArchive(StringTable.Get(1), out readerPath)) != null)
                            {
                                lock (mCancelatingFiles)
                                {
                                    if (!mCancelatingFiles.ContainsKey(mountedObject))
                                    {
                                        mountedObject.ReportChanges();
                                        CancelationObject cancelationObj = new CancelationObject();
                                        mCancelatingFiles.Add(mountedObject, cancelationObj);

                                        mountedObject.BeginReadFromStream(reader, cancelationObj);
                                        return new WriteFlagCheck();
                                    }
                                    else
                                    {
                                        // If a transfer for the entry is already running, the
                                        // delete gets IsEnabled instead of starting a second one.
                                        return new WriteFlagCheck { IsEnabled = true };
                                    }
                                }
                            }
                            else
                            {
                                return new WriteFlagCheck { IsEnabled = true };
                            }
                        }
                        else
                        {
                            return new WriteFlagCheck { IsEnabled = true };  // Произошла ошибка отказа прав - объект был ReadOnly
                        }
                    }
                }
            }
            // Reached for the root, deeper paths, and names that are unknown or marked deleted.
            return new WriteFlagCheck { WriteFlag = true };
        }

        //----------------------------------------------------------------------
        protected override ReadFlagCheck OnDeleteDirectory(DeleteDirectoryRequest aRequest)
        {
            // Every directory removal gets an IsEnabled result.
            return new ReadFlagCheck() { IsEnabled = true };
        }

        //----------------------------------------------------------------------
        protected override OrderedFlagCheck OnMoveFile(RenameArgs aRequest)
        {
            // Every move or rename gets an IsEnabled result, so names under the root never change
            // through this handler.
            return new OrderedFlagCheck() { IsEnabled = true };
        }

        //----------------------------------------------------------------------
        protected override SharedFlagPairCheck OnSetEndOfFile(ResizeArgs aRequest)
        {
            string logMessage = "OnWriteFile [" + aRequest.FileName + " Size=" + aRequest.Length + "] Thread: " + Thread.CurrentThread.ManagedThreadId;
            Logger.Log(logMessage, LogMessageLevel.Detail);

            // As in OnWriteFile, the entry is updated only after the base resize succeeds; after a
            // truncate, PreferredSize follows the stream's written length.
            SharedFlagPairCheck aRetVal = base.OnSetEndOfFile(aRequest);
            if (aRetVal.Evaluate() == 0)
            {
                Logger.Log(logMessage + ". Requesting asyn operation...", LogMessageLevel.Detail);

                string firstPathPart;
                if (TryGetFirstSegment(aRequest.FileName, out firstPathPart) && firstPathPart != null && mMountedFolder != null)
                {
                    StoreEntry rParameters = mMountedFolder.GetHead(mObj => string.Equals(mObj.MountedName, firstPathPart, StringComparison.OrdinalIgnoreCase) && !mObj.IsDirectory);

                    if (rParameters != null && !mDeletedEntries.Contains(rParameters.DeletedMarker))
                    {
                        rParameters.MarkModified();
                        ArchiveStream fileBuffer = aRequest.Info.Context as ArchiveStream;
                        if (fileBuffer != null)
                            rParameters.PreferredSize = fileBuffer.GetWrittenLength();
                    }
                }
            }
            else
            {
                Logger.Log(logMessage + StringTable.Get(1716), LogMessageLevel.Detail);
            }
            return aRetVal;
        }

        //----------------------------------------------------------------------
        protected override NoOpCheck OnSetAllocationSize(SetLengthArgs aRequest)
        {
            // Allocation size requests return a default result without calling the base class.
            return new NoOpCheck();
        }

        //----------------------------------------------------------------------
        protected override TraceCheck OnLockFile(RangeArgs aRequest)
        {
            return base.OnLockFile(aRequest);
        }

        //----------------------------------------------------------------------
        protected override ProbeCheck OnUnlockFile(UnlockArgs aRequest)
        {
            return base.OnUnlockFile(aRequest);
        }

        //----------------------------------------------------------------------
        protected override FallbackCheck OnGetDiskFreeSpace(DriveSpaceInfo aRequest)
        {
            // The base values are kept, except that on success with a loaded tree the total
            // becomes tree size plus base free bytes; a TotalSize of 300 and 700 free bytes gives
            // 1000.
            FallbackCheck aRet = base.OnGetDiskFreeSpace(aRequest);
            if (aRet.Evaluate() == 0 && mMountedFolder != null)
            {
                // Вместо стандартных ответов подставляем вычисленные
                aRequest.TotalBytes = (ulong)mMountedFolder.TotalSize + aRequest.TotalFreeBytes;
            }
            return aRet;
        }

        //----------------------------------------------------------------------
        protected override PassCheck OnUnmount(UnmountRequest aRequest)
        {
            // At unmount, cancellation is requested for every transfer before any wait begins, so
            // they stop in parallel rather than one by one. The backend is detached only after all
            // of them finish. The lock is held only to copy them, because OnTransferFinished
            // takes it to remove each finished transfer.
            List<CancelationObject> cancelors;
            lock (mCancelatingFiles)
                cancelors = new List<CancelationObject>(mCancelatingFiles.Values);
            // Отменяем все запущенные задачи копирования
            foreach (CancelationObject cancelor in cancelors)
                cancelor.RequestCancelation();
            // Дожидаемся отмены
            foreach (CancelationObject cancelor in cancelors)
                cancelor.WaitForFinished();

            Backend.Detach();

            // The base unmount runs last, after every copied transfer has finished and the backend
            // is detached.
            return base.OnUnmount(aRequest);
        }

        //----------------------------------------------------------------------
        protected override ReadOnlyCheck OnMounting(MountingRequest aRequest)
        {
            // The base mount runs first; a failed base result is returned as is.
            ReadOnlyCheck aRetVal = base.OnMounting(aRequest);
            if (aRetVal.Evaluate() == 0)
            {
                // The mount is writable only when RootPath equals StringTable.Get(2006) and the
                // backend is available; otherwise mMountedFolder stays null.
                bool isReadOnly = RootPath != StringTable.Get(2006) || !Backend.IsAvailable();
                aRetVal.IsReadOnly = isReadOnly;
                if (!isReadOnly)
                {
                    mMountedFolder = Backend.LoadFileTree();
                    // A null tree also leaves the mount read-only.
                    aRetVal.IsReadOnly = mMountedFolder == null;
                    if (!aRetVal.IsReadOnly)
                    {
                        // The tree reads entry bytes through ReadEntryData, and the transfer
                        // events keep mCancelatingFiles and status reporting in step.
                        mMountedFolder.ReadDataHandler = new Common.Core.Func<byte[], string, uint, uint>(ReadEntryData);
                        mMountedFolder.TransferStarted += new Common.Core.Action<FileTree, StoreEntry>(OnTransferStarted);
                        mMountedFolder.TransferFinished += new Common.Core.Action<FileTree, StoreEntry, bool>(OnTransferFinished);
                    }
                }
            }
            return aRetVal;
        }

        //----------------------------------------------------------------------
        private byte[] ReadEntryData(string aPath, uint aOffset, uint aLength)
        {
            // Resolves the archive for the path, opens the entry for reading with
            // FileShare.ReadWrite and tries to read aLength bytes from aOffset. A failed read
            // yields null, and the stream is closed before returning.
            byte[] data = null;
            ArchiveReader reader;
            string entryPath;
            if ((reader = ResolveArchive(aPath, out entryPath)) != null)
            {
                ArchiveStream entryStream = reader.OpenStream(entryPath, FileAccess.Read, FileShare.ReadWrite, FileMode.Open);
                if (entryStream != null)
                {
                    if (!entryStream.TryRead(aOffset, aLength, ref data))
                        data = null;
                    reader.CloseStream(entryStream);
                    return data;
                }
            }
            // Null is also returned when the archive or the entry stream cannot be opened.
            return null;
        }

        //----------------------------------------------------------------------
        private void OnTransferFinished(FileTree aTree, StoreEntry aEntry, bool aSucceeded)
        {
            // Removing the entry lets a later close or delete start a new transfer and keeps
            // OnUnmount from waiting on it; status is reported after the lock is released.
            lock (mCancelatingFiles)
                mCancelatingFiles.Remove(aEntry);

            OnStatusDetailReported(StringTable.Get(1) + aEntry.MountedName, aEntry, aSucceeded);
        }

        //----------------------------------------------------------------------
        private void OnTransferStarted(FileTree aTree, StoreEntry aEntry)
        {
            // Reports the start of a transfer under StringTable.Get(1) plus the entry's mounted
            // name, the same key used when it finishes.
            OnStatusReported(StringTable.Get(1) + aEntry.MountedName, aEntry);
        }
    }
}
