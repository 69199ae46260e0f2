using System.Collections.Generic;
using System.Linq;

namespace App.FileSystem
{
    /// <summary>
    /// Base for a drive whose every request type runs through the same chain. Each
    /// FileOperationFactory builds one frame per request, in list order. A frame may rewrite the
    /// request or stop the chain. The core On method runs only if no frame stopped it. Then
    /// every frame that was created is unwound, last created first. Subclasses supply the core work
    /// through the abstract On methods and cannot change the chain order, because every Handle
    /// override is sealed.
    /// </summary>
    public abstract class ChainedFileSystem : DokanFileSystemBase
    {
        /// <summary>
        /// Core work for HandleCreateFile. It receives the request as the last frame left it, not
        /// the original, unless the chain is empty. It is never called when a frame stopped the
        /// chain.
        /// </summary>
        protected abstract QuadFlagCheck OnCreateFile(OpenRequest request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract ExistsCheck OnOpenDirectory(OpenDirectoryRequest request);
        /// <summary>
        /// Core work for HandleCreateDirectory. It gets the request returned by the last frame, or
        /// the caller's request when there are no implementations.
        /// </summary>
        protected abstract LockedCheck OnCreateDirectory(CreateDirectoryRequest request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract BasicCheck OnCleanup(CleanupRequest request);
        /// <summary>
        /// Core work for HandleCloseFile. It runs only when every frame's ShouldContinue returned
        /// true.
        /// </summary>
        protected abstract DeniedCheck OnCloseFile(CloseFileRequest request);
        /// <summary>
        /// Core work for HandleReadFile. Its return value is handed to every frame's Unwind before
        /// HandleReadFile returns it.
        /// </summary>
        protected abstract FlagPairCheck OnReadFile(ReadFileRequest request);
        /// <summary>
        /// Core work for HandleWriteFile. It receives the request produced by the last frame's
        /// Request property.
        /// </summary>
        protected abstract ActiveFlagPairCheck OnWriteFile(WriteFileRequest request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract SecondFlagCheck OnFlushFileBuffers(FlushFileBuffersRequest request);
        /// <summary>
        /// Core work for HandleGetFileInformation. It is skipped when any frame stops the chain.
        /// </summary>
        protected abstract NegatedPairCheck OnGetFileInformation(FileInfoArgs request);
        /// <summary>
        /// Core work for HandleFindFiles. It is skipped when any frame stops the chain.
        /// </summary>
        protected abstract SecondFlagStrictCheck OnFindFiles(FindFilesRequest request);
        /// <summary>
        /// Core work for HandleSetFileAttributes. It is skipped when any frame stops the chain.
        /// </summary>
        protected abstract SpareCheck OnSetFileAttributes(AttributesArgs request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract IdleCheck OnSetFileTime(FileTimesArgs request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract WriteFlagCheck OnDeleteFile(DeleteFileRequest request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract ReadFlagCheck OnDeleteDirectory(DeleteDirectoryRequest request);
        /// <summary>
        /// Core work for HandleMoveFile. It receives the request as rewritten by the chain.
        /// </summary>
        protected abstract OrderedFlagCheck OnMoveFile(RenameArgs request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract SharedFlagPairCheck OnSetEndOfFile(ResizeArgs request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract NoOpCheck OnSetAllocationSize(SetLengthArgs request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract TraceCheck OnLockFile(RangeArgs request);
        /// <summary>
        /// Core work for HandleUnlockFile. It receives the request as rewritten by the chain.
        /// </summary>
        protected abstract ProbeCheck OnUnlockFile(UnlockArgs request);
        /// <summary>
        /// The core decorator function
        /// </summary>
        protected abstract FallbackCheck OnGetDiskFreeSpace(DriveSpaceInfo request);
        /// <summary>
        /// Core work for HandleUnmount. It receives the request as rewritten by the chain.
        /// </summary>
        protected abstract PassCheck OnUnmount(UnmountRequest request);
        /// <summary>
        /// Core work for HandleMounting. It receives the request as rewritten by the chain.
        /// </summary>
        protected abstract ReadOnlyCheck OnMounting(MountingRequest request);

        /// <summary>
        /// List of function implementations used to build chain of resposibility
        /// </summary>
        private List<FileOperationFactory> implementations =
            new List<FileOperationFactory>();

        /// <summary>
        /// Creates a chain from an IEnumerable
        /// </summary>
        public ChainedFileSystem(IEnumerable<FileOperationFactory> implementations)
        {
            // A null sequence leaves the chain empty. Every Handle method then calls its On
            // method directly with the caller's request and unwinds nothing. The list order fixes
            // the order of the steps for every request type, and unwinding uses the reverse of
            // that order.
            if (implementations != null)
                this.implementations.AddRange(implementations);
        }

        /// <summary>
        /// Creates a chain from a single implementation
        /// </summary>
        public ChainedFileSystem(FileOperationFactory implementation)
        {
            // The one implementation is added as given, so it becomes a chain of exactly one step.
            this.implementations.Add(implementation);
        }


        protected sealed override QuadFlagCheck
            HandleCreateFile(OpenRequest request)
        {
            // Starts as the caller's request and is replaced only by frames that let the chain go
            // on. The core method therefore sees the output of the last frame.
            OpenRequest current = request;
            // Stays null only until the chain stops or the core method runs. Every path assigns it
            // before the unwind loop starts.
            QuadFlagCheck result = null;
            // Also serves as the loop guard. Once a frame says stop, no later implementation is
            // asked to create a frame.
            bool proceed = true;
            // LIFO storage gives the reverse order for unwinding. The first frame created is the
            // last one unwound, so each step undoes its work after every step that ran inside it.
            var stack = new Stack<CreateFileFrame>();
            // Each implementation receives the request as left by the one before it, not the
            // original request.
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateOpen(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    // When the chain stops, the core method does not run. This new object with
                    // IsEnabled set to true becomes the result that every created frame sees in
                    // Unwind and that the caller receives.
                    var shortResult = new QuadFlagCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnCreateFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                // This includes the frame that stopped the chain, because it was pushed before
                // proceed was checked.
                CreateFileFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern as HandleCreateFile, built from CreateClose frames and ending in
        /// OnOpenDirectory.
        /// </summary>
        protected sealed override ExistsCheck
            HandleOpenDirectory(OpenDirectoryRequest request)
        {
            OpenDirectoryRequest current = request;
            ExistsCheck result = null;
            bool proceed = true;
            var stack = new Stack<OpenDirectoryFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateClose(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    // The chain stopped, so OnOpenDirectory will not run. This enabled
                    // ExistsCheck is what the frames and the caller receive.
                    var shortResult = new ExistsCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnOpenDirectory(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                // The frames unwind in reverse creation order, including the frame that stopped
                // the chain.
                OpenDirectoryFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateRead frames and ending in OnCreateDirectory.
        /// </summary>
        protected sealed override LockedCheck
            HandleCreateDirectory(CreateDirectoryRequest request)
        {
            CreateDirectoryRequest current = request;
            LockedCheck result = null;
            bool proceed = true;
            var stack = new Stack<CreateDirectoryFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateRead(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new LockedCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnCreateDirectory(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                CreateDirectoryFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateWrite frames and ending in OnCleanup.
        /// </summary>
        protected sealed override BasicCheck
            HandleCleanup(CleanupRequest request)
        {
            CleanupRequest current = request;
            BasicCheck result = null;
            bool proceed = true;
            var stack = new Stack<CleanupFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateWrite(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new BasicCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnCleanup(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                CleanupFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateFlush frames and ending in OnCloseFile.
        /// </summary>
        protected sealed override DeniedCheck
            HandleCloseFile(CloseFileRequest request)
        {
            CloseFileRequest current = request;
            DeniedCheck result = null;
            bool proceed = true;
            var stack = new Stack<CloseFileFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateFlush(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new DeniedCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnCloseFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                CloseFileFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateDelete frames and ending in OnReadFile.
        /// </summary>
        protected sealed override FlagPairCheck
            HandleReadFile(ReadFileRequest request)
        {
            ReadFileRequest current = request;
            FlagPairCheck result = null;
            bool proceed = true;
            var stack = new Stack<DeleteOperation>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateDelete(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new FlagPairCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnReadFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                DeleteOperation frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateMove frames and ending in OnWriteFile.
        /// </summary>
        protected sealed override ActiveFlagPairCheck
            HandleWriteFile(WriteFileRequest request)
        {
            WriteFileRequest current = request;
            ActiveFlagPairCheck result = null;
            bool proceed = true;
            var stack = new Stack<EnumerateRequest>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateMove(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new ActiveFlagPairCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnWriteFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                EnumerateRequest frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateLock frames and ending in OnFlushFileBuffers.
        /// </summary>
        protected sealed override SecondFlagCheck
            HandleFlushFileBuffers(FlushFileBuffersRequest request)
        {
            FlushFileBuffersRequest current = request;
            SecondFlagCheck result = null;
            bool proceed = true;
            var stack = new Stack<FlushFileBuffersFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateLock(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new SecondFlagCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnFlushFileBuffers(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                FlushFileBuffersFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateUnlock frames and ending in OnGetFileInformation.
        /// </summary>
        protected sealed override NegatedPairCheck
            HandleGetFileInformation(FileInfoArgs request)
        {
            FileInfoArgs current = request;
            NegatedPairCheck result = null;
            bool proceed = true;
            var stack = new Stack<GetFileInformationFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateUnlock(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new NegatedPairCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnGetFileInformation(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                GetFileInformationFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateFindFiles frames and ending in OnFindFiles.
        /// </summary>
        protected sealed override SecondFlagStrictCheck
            HandleFindFiles(FindFilesRequest request)
        {
            FindFilesRequest current = request;
            SecondFlagStrictCheck result = null;
            bool proceed = true;
            var stack = new Stack<FindFilesFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateFindFiles(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new SecondFlagStrictCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnFindFiles(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                FindFilesFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateGetInfo frames and ending in OnSetFileAttributes.
        /// </summary>
        protected sealed override SpareCheck
            HandleSetFileAttributes(AttributesArgs request)
        {
            AttributesArgs current = request;
            SpareCheck result = null;
            bool proceed = true;
            var stack = new Stack<SetFileAttributesFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateGetInfo(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new SpareCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnSetFileAttributes(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                SetFileAttributesFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateSetAttributes frames and ending in
        /// OnSetFileTime.
        /// </summary>
        protected sealed override IdleCheck
            HandleSetFileTime(FileTimesArgs request)
        {
            FileTimesArgs current = request;
            IdleCheck result = null;
            bool proceed = true;
            var stack = new Stack<SetFileTimeFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateSetAttributes(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new IdleCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnSetFileTime(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                SetFileTimeFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateDirectory frames and ending in OnDeleteFile.
        /// </summary>
        protected sealed override WriteFlagCheck
            HandleDeleteFile(DeleteFileRequest request)
        {
            DeleteFileRequest current = request;
            WriteFlagCheck result = null;
            bool proceed = true;
            var stack = new Stack<DeleteFileFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateDirectory(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new WriteFlagCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnDeleteFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                DeleteFileFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateDeleteDirectory frames and ending in
        /// OnDeleteDirectory.
        /// </summary>
        protected sealed override ReadFlagCheck
            HandleDeleteDirectory(DeleteDirectoryRequest request)
        {
            DeleteDirectoryRequest current = request;
            ReadFlagCheck result = null;
            bool proceed = true;
            var stack = new Stack<DeleteDirectoryOperation>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateDeleteDirectory(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new ReadFlagCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnDeleteDirectory(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                DeleteDirectoryOperation frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateSetTime frames and ending in OnMoveFile.
        /// </summary>
        protected sealed override OrderedFlagCheck
            HandleMoveFile(RenameArgs request)
        {
            RenameArgs current = request;
            OrderedFlagCheck result = null;
            bool proceed = true;
            var stack = new Stack<MoveFileFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateSetTime(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new OrderedFlagCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnMoveFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                MoveFileFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateGetVolume frames and ending in OnSetEndOfFile.
        /// </summary>
        protected sealed override SharedFlagPairCheck
            HandleSetEndOfFile(ResizeArgs request)
        {
            ResizeArgs current = request;
            SharedFlagPairCheck result = null;
            bool proceed = true;
            var stack = new Stack<GetVolumeOperation>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateGetVolume(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new SharedFlagPairCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnSetEndOfFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                GetVolumeOperation frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateCleanup frames and ending in OnSetAllocationSize.
        /// </summary>
        protected sealed override NoOpCheck
            HandleSetAllocationSize(SetLengthArgs request)
        {
            SetLengthArgs current = request;
            NoOpCheck result = null;
            bool proceed = true;
            var stack = new Stack<CleanupOperation>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateCleanup(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new NoOpCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnSetAllocationSize(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                CleanupOperation frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateMount frames and ending in OnLockFile.
        /// </summary>
        protected sealed override TraceCheck
            HandleLockFile(RangeArgs request)
        {
            RangeArgs current = request;
            TraceCheck result = null;
            bool proceed = true;
            var stack = new Stack<LockFileFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateMount(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new TraceCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnLockFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                LockFileFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateUnmount frames and ending in
        /// OnUnlockFile.
        /// </summary>
        protected sealed override ProbeCheck
            HandleUnlockFile(UnlockArgs request)
        {
            UnlockArgs current = request;
            ProbeCheck result = null;
            bool proceed = true;
            var stack = new Stack<UnlockFileFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateUnmount(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new ProbeCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnUnlockFile(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                UnlockFileFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateFindStreams frames and ending in
        /// OnGetDiskFreeSpace.
        /// </summary>
        protected sealed override FallbackCheck
            HandleGetDiskFreeSpace(DriveSpaceInfo request)
        {
            DriveSpaceInfo current = request;
            FallbackCheck result = null;
            bool proceed = true;
            var stack = new Stack<GetDiskFreeSpaceFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateFindStreams(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new FallbackCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnGetDiskFreeSpace(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                GetDiskFreeSpaceFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateGetSecurity frames and ending in
        /// OnUnmount.
        /// </summary>
        protected sealed override PassCheck
            HandleUnmount(UnmountRequest request)
        {
            UnmountRequest current = request;
            PassCheck result = null;
            bool proceed = true;
            var stack = new Stack<UnmountFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateGetSecurity(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new PassCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnUnmount(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                UnmountFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
        
        /// <summary>
        /// The same chain pattern, built from CreateSetSecurity frames and ending in OnMounting.
        /// </summary>
        protected sealed override ReadOnlyCheck
            HandleMounting(MountingRequest request)
        {
            MountingRequest current = request;
            ReadOnlyCheck result = null;
            bool proceed = true;
            var stack = new Stack<MountingFrame>();
            for (int i = 0; i < implementations.Count && proceed; ++i)
            {
                // run throught prepare. This function can chain some objects to ligher our your chain if it has short
                // circutit for logic.
                var step = implementations[i].CreateSetSecurity(current);
                // did we short curcuit?
                proceed = step.ShouldContinue();
                // Push it onto the stack
                stack.Push(step);
                // if we shortcirtuit, dont update request.
                // We push the result regardless so it can handle 'unwinding' later.
                if (proceed)
                    current = step.Request;
                else
                {
                    var shortResult = new ReadOnlyCheck();
                    shortResult.IsEnabled = true;
                    result = shortResult;
                }
            }

            // Run though the 'real logic'.
            if (proceed)
                // run core logic
                result = OnMounting(current);

            // deal with unwinding or rolling back our changes. Chain will deal with it.
            while (stack.Count > 0)
            {
                // The frames unwind last created first, and each receives the single shared
                // result.
                MountingFrame frame = stack.Pop();
                frame.Unwind(result);
            }

            return result;
        }
    }
}
