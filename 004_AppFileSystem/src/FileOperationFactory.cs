/*
 * Supplies, for each of twenty-two file-system operations, a factory method that wraps an incoming
 * request in a frame object together with two delegates: a predicate that decides whether the
 * operation may go ahead and a handler that receives the frame plus a check object of a type
 * specific to that operation. Both delegates are bound to this instance's virtual methods, so a
 * subclass changes behavior by overriding the matching Can and Handle pair, not the factory
 * methods. Every base predicate returns true and every base handler is empty, so a subclass that
 * overrides nothing accepts every request and does no work. The factory keeps no state and never
 * invokes the delegates itself; each call only builds a new frame.
 */
using System;

namespace App.FileSystem
{
    public abstract class FileOperationFactory
    {
        /// <summary>
        /// Protected and empty: instances come only from subclasses, and there is no field to set
        /// up before the Create methods run.
        /// </summary>
        protected FileOperationFactory()
        {
        }

        public CreateFileFrame CreateOpen(OpenRequest request)
        {
            // The Common.Core.Func<bool, CreateFileFrame> delegate is built from CanOpen, which
            // takes a CreateFileFrame and returns bool, so this delegate type lists its result
            // type first, the reverse of System.Func; keep that order when adding an operation.
            return new CreateFileFrame(request, new Common.Core.Func<bool, CreateFileFrame>(CanOpen), new Common.Core.Action<CreateFileFrame, QuadFlagCheck>(HandleOpen));
        }

        /// <summary>
        /// Returning true accepts every open; an override can inspect the frame and return false.
        /// Because the delegate was created through this, the most-derived override is what runs,
        /// even though the base method is named in CreateOpen.
        /// </summary>
        protected virtual bool CanOpen(CreateFileFrame operation)
        {
            return true;
        }

        /// <summary>
        /// Empty by default, so an open does no work unless a subclass overrides it; the
        /// QuadFlagCheck argument comes from whoever invokes the delegate, not from the factory.
        /// </summary>
        protected virtual void HandleOpen(CreateFileFrame operation, QuadFlagCheck check)
        {
        }

        public OpenDirectoryFrame CreateClose(OpenDirectoryRequest request)
        {
            // Same pattern as CreateOpen, with OpenDirectoryFrame and ExistsCheck; the request,
            // predicate and handler types must all agree with that constructor's parameters or the
            // call does not compile.
            return new OpenDirectoryFrame(request, new Common.Core.Func<bool, OpenDirectoryFrame>(CanClose), new Common.Core.Action<OpenDirectoryFrame, ExistsCheck>(HandleClose));
        }

        protected virtual bool CanClose(OpenDirectoryFrame operation)
        {
            return true;
        }

        /// <summary>
        /// An override must keep the ExistsCheck parameter type exactly, or the override keyword
        /// fails to compile instead of replacing this method.
        /// </summary>
        protected virtual void HandleClose(OpenDirectoryFrame operation, ExistsCheck check)
        {
        }

        public CreateDirectoryFrame CreateRead(CreateDirectoryRequest request)
        {
            // For example, a subclass that overrides only CanRead to return false still gets a
            // CreateDirectoryFrame from this method, because the factory never calls the
            // predicate; the refusal only takes effect when the frame uses it.
            return new CreateDirectoryFrame(request, new Common.Core.Func<bool, CreateDirectoryFrame>(CanRead), new Common.Core.Action<CreateDirectoryFrame, LockedCheck>(HandleRead));
        }

        protected virtual bool CanRead(CreateDirectoryFrame operation)
        {
            return true;
        }

        protected virtual void HandleRead(CreateDirectoryFrame operation, LockedCheck check)
        {
        }

        public CleanupFrame CreateWrite(CleanupRequest request)
        {
            // Each call allocates a new CleanupFrame and two new delegate instances; nothing is
            // cached, so two calls with the same request yield two distinct frames that share
            // nothing through the factory.
            return new CleanupFrame(request, new Common.Core.Func<bool, CleanupFrame>(CanWrite), new Common.Core.Action<CleanupFrame, BasicCheck>(HandleWrite));
        }

        protected virtual bool CanWrite(CleanupFrame operation)
        {
            return true;
        }

        /// <summary>
        /// The base method ignores both arguments, so a write does nothing until overridden.
        /// </summary>
        protected virtual void HandleWrite(CleanupFrame operation, BasicCheck check)
        {
        }

        public CloseFileFrame CreateFlush(CloseFileRequest request)
        {
            // Builds the flush frame from a CloseFileRequest; overriding CanFlush or HandleFlush
            // affects only frames made here.
            return new CloseFileFrame(request, new Common.Core.Func<bool, CloseFileFrame>(CanFlush), new Common.Core.Action<CloseFileFrame, DeniedCheck>(HandleFlush));
        }

        protected virtual bool CanFlush(CloseFileFrame operation)
        {
            return true;
        }

        protected virtual void HandleFlush(CloseFileFrame operation, DeniedCheck check)
        {
        }

        /// <summary>
        /// The parameter types do not follow the method names here and in several factory methods
        /// below. The delete operation takes a ReadFileRequest, and the types are paired exactly as
        /// written.
        /// </summary>
        public DeleteOperation CreateDelete(ReadFileRequest request)
        {
            // Overriding HandleDelete needs the FlagPairCheck parameter exactly; any other check
            // type declares a new overload that the delegate built here never calls.
            return new DeleteOperation(request, new Common.Core.Func<bool, DeleteOperation>(CanDelete), new Common.Core.Action<DeleteOperation, FlagPairCheck>(HandleDelete));
        }

        protected virtual bool CanDelete(DeleteOperation operation)
        {
            return true;
        }

        protected virtual void HandleDelete(DeleteOperation operation, FlagPairCheck check)
        {
        }

        /// <summary>
        /// Move builds an EnumerateRequest from a WriteFileRequest; the names do not describe the
        /// pairing, so change it only together with the constructor it calls.
        /// </summary>
        public EnumerateRequest CreateMove(WriteFileRequest request)
        {
            // The returned object's type name ends in Request, yet it is built the same way as the
            // frames, from the request and two delegates bound to this instance.
            return new EnumerateRequest(request, new Common.Core.Func<bool, EnumerateRequest>(CanMove), new Common.Core.Action<EnumerateRequest, ActiveFlagPairCheck>(HandleMove));
        }

        protected virtual bool CanMove(EnumerateRequest operation)
        {
            return true;
        }

        protected virtual void HandleMove(EnumerateRequest operation, ActiveFlagPairCheck check)
        {
        }

        public FlushFileBuffersFrame CreateLock(FlushFileBuffersRequest request)
        {
            // Pairs the lock frame with SecondFlagCheck; the same request object can be passed to
            // several Create methods, since nothing here stores it.
            return new FlushFileBuffersFrame(request, new Common.Core.Func<bool, FlushFileBuffersFrame>(CanLock), new Common.Core.Action<FlushFileBuffersFrame, SecondFlagCheck>(HandleLock));
        }

        protected virtual bool CanLock(FlushFileBuffersFrame operation)
        {
            return true;
        }

        protected virtual void HandleLock(FlushFileBuffersFrame operation, SecondFlagCheck check)
        {
        }

        /// <summary>
        /// Unlock takes a FileInfoArgs, and lock takes a FlushFileBuffersRequest, so the two are not symmetric
        /// in their request types.
        /// </summary>
        public GetFileInformationFrame CreateUnlock(FileInfoArgs request)
        {
            // Wraps a FileInfoArgs in a GetFileInformationFrame; CanUnlock and HandleUnlock
            // receive that frame, not the args object.
            return new GetFileInformationFrame(request, new Common.Core.Func<bool, GetFileInformationFrame>(CanUnlock), new Common.Core.Action<GetFileInformationFrame, NegatedPairCheck>(HandleUnlock));
        }

        protected virtual bool CanUnlock(GetFileInformationFrame operation)
        {
            return true;
        }

        protected virtual void HandleUnlock(GetFileInformationFrame operation, NegatedPairCheck check)
        {
        }

        public FindFilesFrame CreateFindFiles(FindFilesRequest request)
        {
            // The factory passes the FindFilesRequest through untouched and neither creates nor
            // fills its Files list.
            return new FindFilesFrame(request, new Common.Core.Func<bool, FindFilesFrame>(CanFindFiles), new Common.Core.Action<FindFilesFrame, SecondFlagStrictCheck>(HandleFindFiles));
        }

        protected virtual bool CanFindFiles(FindFilesFrame operation)
        {
            return true;
        }

        /// <summary>
        /// With the empty base handler, the request's Files list stays as the caller left it, null
        /// if never assigned.
        /// </summary>
        protected virtual void HandleFindFiles(FindFilesFrame operation, SecondFlagStrictCheck check)
        {
        }

        public SetFileAttributesFrame CreateGetInfo(AttributesArgs request)
        {
            // Wraps AttributesArgs in a SetFileAttributesFrame whose handler gets a SpareCheck.
            return new SetFileAttributesFrame(request, new Common.Core.Func<bool, SetFileAttributesFrame>(CanGetInfo), new Common.Core.Action<SetFileAttributesFrame, SpareCheck>(HandleGetInfo));
        }

        protected virtual bool CanGetInfo(SetFileAttributesFrame operation)
        {
            return true;
        }

        protected virtual void HandleGetInfo(SetFileAttributesFrame operation, SpareCheck check)
        {
        }

        public SetFileTimeFrame CreateSetAttributes(FileTimesArgs request)
        {
            // Wraps FileTimesArgs in a SetFileTimeFrame paired with IdleCheck.
            return new SetFileTimeFrame(request, new Common.Core.Func<bool, SetFileTimeFrame>(CanSetAttributes), new Common.Core.Action<SetFileTimeFrame, IdleCheck>(HandleSetAttributes));
        }

        protected virtual bool CanSetAttributes(SetFileTimeFrame operation)
        {
            return true;
        }

        protected virtual void HandleSetAttributes(SetFileTimeFrame operation, IdleCheck check)
        {
        }

        public DeleteFileFrame CreateDirectory(DeleteFileRequest request)
        {
            // The method name here is CreateDirectory, not CreateCreateDirectory, while its
            // predicate and handler keep the CanCreateDirectory and HandleCreateDirectory names.
            return new DeleteFileFrame(request, new Common.Core.Func<bool, DeleteFileFrame>(CanCreateDirectory), new Common.Core.Action<DeleteFileFrame, WriteFlagCheck>(HandleCreateDirectory));
        }

        protected virtual bool CanCreateDirectory(DeleteFileFrame operation)
        {
            return true;
        }

        protected virtual void HandleCreateDirectory(DeleteFileFrame operation, WriteFlagCheck check)
        {
        }

        public DeleteDirectoryOperation CreateDeleteDirectory(DeleteDirectoryRequest request)
        {
            // Builds the directory-delete operation with ReadFlagCheck as the handler's check
            // type.
            return new DeleteDirectoryOperation(request, new Common.Core.Func<bool, DeleteDirectoryOperation>(CanDeleteDirectory), new Common.Core.Action<DeleteDirectoryOperation, ReadFlagCheck>(HandleDeleteDirectory));
        }

        protected virtual bool CanDeleteDirectory(DeleteDirectoryOperation operation)
        {
            return true;
        }

        protected virtual void HandleDeleteDirectory(DeleteDirectoryOperation operation, ReadFlagCheck check)
        {
        }

        public MoveFileFrame CreateSetTime(RenameArgs request)
        {
            // Wraps RenameArgs in a MoveFileFrame paired with OrderedFlagCheck.
            return new MoveFileFrame(request, new Common.Core.Func<bool, MoveFileFrame>(CanSetTime), new Common.Core.Action<MoveFileFrame, OrderedFlagCheck>(HandleSetTime));
        }

        protected virtual bool CanSetTime(MoveFileFrame operation)
        {
            return true;
        }

        protected virtual void HandleSetTime(MoveFileFrame operation, OrderedFlagCheck check)
        {
        }

        public GetVolumeOperation CreateGetVolume(ResizeArgs request)
        {
            // Wraps ResizeArgs in a GetVolumeOperation paired with SharedFlagPairCheck.
            return new GetVolumeOperation(request, new Common.Core.Func<bool, GetVolumeOperation>(CanGetVolume), new Common.Core.Action<GetVolumeOperation, SharedFlagPairCheck>(HandleGetVolume));
        }

        protected virtual bool CanGetVolume(GetVolumeOperation operation)
        {
            return true;
        }

        protected virtual void HandleGetVolume(GetVolumeOperation operation, SharedFlagPairCheck check)
        {
        }

        /// <summary>
        /// Cleanup takes a SetLengthArgs, while close above takes an OpenDirectoryRequest.
        /// </summary>
        public CleanupOperation CreateCleanup(SetLengthArgs request)
        {
            // Pairs the cleanup operation with NoOpCheck; the base handler is empty here as for
            // every other operation.
            return new CleanupOperation(request, new Common.Core.Func<bool, CleanupOperation>(CanCleanup), new Common.Core.Action<CleanupOperation, NoOpCheck>(HandleCleanup));
        }

        protected virtual bool CanCleanup(CleanupOperation operation)
        {
            return true;
        }

        protected virtual void HandleCleanup(CleanupOperation operation, NoOpCheck check)
        {
        }

        public LockFileFrame CreateMount(RangeArgs request)
        {
            // Wraps RangeArgs in a LockFileFrame whose handler gets a TraceCheck.
            return new LockFileFrame(request, new Common.Core.Func<bool, LockFileFrame>(CanMount), new Common.Core.Action<LockFileFrame, TraceCheck>(HandleMount));
        }

        protected virtual bool CanMount(LockFileFrame operation)
        {
            return true;
        }

        protected virtual void HandleMount(LockFileFrame operation, TraceCheck check)
        {
        }

        public UnlockFileFrame CreateUnmount(UnlockArgs request)
        {
            // Wraps UnlockArgs in an UnlockFileFrame paired with ProbeCheck.
            return new UnlockFileFrame(request, new Common.Core.Func<bool, UnlockFileFrame>(CanUnmount), new Common.Core.Action<UnlockFileFrame, ProbeCheck>(HandleUnmount));
        }

        protected virtual bool CanUnmount(UnlockFileFrame operation)
        {
            return true;
        }

        protected virtual void HandleUnmount(UnlockFileFrame operation, ProbeCheck check)
        {
        }

        /// <summary>
        /// Find-streams, get-security and set-security also take request types whose names do not
        /// match the operation: DriveSpaceInfo, UnmountRequest and MountingRequest.
        /// </summary>
        public GetDiskFreeSpaceFrame CreateFindStreams(DriveSpaceInfo request)
        {
            // Wraps DriveSpaceInfo in a GetDiskFreeSpaceFrame paired with FallbackCheck.
            return new GetDiskFreeSpaceFrame(request, new Common.Core.Func<bool, GetDiskFreeSpaceFrame>(CanFindStreams), new Common.Core.Action<GetDiskFreeSpaceFrame, FallbackCheck>(HandleFindStreams));
        }

        protected virtual bool CanFindStreams(GetDiskFreeSpaceFrame operation)
        {
            return true;
        }

        protected virtual void HandleFindStreams(GetDiskFreeSpaceFrame operation, FallbackCheck check)
        {
        }

        public UnmountFrame CreateGetSecurity(UnmountRequest request)
        {
            // Builds an UnmountFrame whose handler receives a PassCheck.
            return new UnmountFrame(request, new Common.Core.Func<bool, UnmountFrame>(CanGetSecurity), new Common.Core.Action<UnmountFrame, PassCheck>(HandleGetSecurity));
        }

        protected virtual bool CanGetSecurity(UnmountFrame operation)
        {
            return true;
        }

        protected virtual void HandleGetSecurity(UnmountFrame operation, PassCheck check)
        {
        }

        public MountingFrame CreateSetSecurity(MountingRequest request)
        {
            // Last of the operations; like the rest, it accepts by default and its handler does
            // nothing.
            return new MountingFrame(request, new Common.Core.Func<bool, MountingFrame>(CanSetSecurity), new Common.Core.Action<MountingFrame, ReadOnlyCheck>(HandleSetSecurity));
        }

        protected virtual bool CanSetSecurity(MountingFrame operation)
        {
            return true;
        }

        protected virtual void HandleSetSecurity(MountingFrame operation, ReadOnlyCheck check)
        {
        }
    }
}
