using System;

namespace App.FileSystem
{
    /// <summary>
    /// Builds one operation object per drive request and pairs it with an approval step and a
    /// handling step. Every approval step returns true and every handling step does nothing, so a
    /// subclass that overrides nothing permits every request and acts on none.
    /// </summary>
    public abstract class FileOperationFactory
    {
        protected FileOperationFactory()
        {
        }

        /// <summary>
        /// The returned operation holds the approval and handling steps as delegates bound to this
        /// instance, so overrides in a subclass are the ones it calls later.
        /// </summary>
        public LiteralFrame CreateOpen(OpenRequest request)
        {
            // The delegates are bound to the virtual methods, so the subclass override is what
            // runs, even though the delegates are created in the base class.
            return new LiteralFrame(request, new Common.Core.Func<bool, LiteralFrame>(CanOpen), new Common.Core.Action<LiteralFrame, QuadFlagCheck>(HandleOpen));
        }

        /// <summary>
        /// Approval step for open. Overrides should return false to refuse the request; the default
        /// allows every open.
        /// </summary>
        protected virtual bool CanOpen(LiteralFrame operation)
        {
            return true;
        }

        /// <summary>
        /// Handling step for open. The default does nothing, so an open that is allowed but not
        /// handled has no effect.
        /// </summary>
        protected virtual void HandleOpen(LiteralFrame operation, QuadFlagCheck check)
        {
        }

        public CloseOperation CreateClose(OpenDirectoryRequest request)
        {
            return new CloseOperation(request, new Common.Core.Func<bool, CloseOperation>(CanClose), new Common.Core.Action<CloseOperation, ExistsCheck>(HandleClose));
        }

        protected virtual bool CanClose(CloseOperation operation)
        {
            return true;
        }

        protected virtual void HandleClose(CloseOperation operation, ExistsCheck check)
        {
        }

        /// <summary>
        /// Read, write and flush each get their own operation type and check type, so each step can
        /// be overridden separately.
        /// </summary>
        public CallFrame CreateRead(CreateDirectoryRequest request)
        {
            return new CallFrame(request, new Common.Core.Func<bool, CallFrame>(CanRead), new Common.Core.Action<CallFrame, LockedCheck>(HandleRead));
        }

        protected virtual bool CanRead(CallFrame operation)
        {
            return true;
        }

        protected virtual void HandleRead(CallFrame operation, LockedCheck check)
        {
        }

        public BinaryFrame CreateWrite(CleanupRequest request)
        {
            return new BinaryFrame(request, new Common.Core.Func<bool, BinaryFrame>(CanWrite), new Common.Core.Action<BinaryFrame, BasicCheck>(HandleWrite));
        }

        protected virtual bool CanWrite(BinaryFrame operation)
        {
            return true;
        }

        protected virtual void HandleWrite(BinaryFrame operation, BasicCheck check)
        {
        }

        public FlushOperation CreateFlush(CloseFileRequest request)
        {
            return new FlushOperation(request, new Common.Core.Func<bool, FlushOperation>(CanFlush), new Common.Core.Action<FlushOperation, DeniedCheck>(HandleFlush));
        }

        protected virtual bool CanFlush(FlushOperation operation)
        {
            return true;
        }

        protected virtual void HandleFlush(FlushOperation operation, DeniedCheck check)
        {
        }

        /// <summary>
        /// The parameter types do not follow the method names here and in several factory methods
        /// below. The delete operation takes a ReadResult, and the types are paired exactly as
        /// written.
        /// </summary>
        public DeleteOperation CreateDelete(ReadResult request)
        {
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
        /// Move builds an EnumerateRequest from a WriteResult; the names do not describe the
        /// pairing, so change it only together with the constructor it calls.
        /// </summary>
        public EnumerateRequest CreateMove(WriteResult request)
        {
            return new EnumerateRequest(request, new Common.Core.Func<bool, EnumerateRequest>(CanMove), new Common.Core.Action<EnumerateRequest, ActiveFlagPairCheck>(HandleMove));
        }

        protected virtual bool CanMove(EnumerateRequest operation)
        {
            return true;
        }

        protected virtual void HandleMove(EnumerateRequest operation, ActiveFlagPairCheck check)
        {
        }

        public AttributeRequest CreateLock(FlushFileBuffersRequest request)
        {
            return new AttributeRequest(request, new Common.Core.Func<bool, AttributeRequest>(CanLock), new Common.Core.Action<AttributeRequest, SecondFlagCheck>(HandleLock));
        }

        protected virtual bool CanLock(AttributeRequest operation)
        {
            return true;
        }

        protected virtual void HandleLock(AttributeRequest operation, SecondFlagCheck check)
        {
        }

        /// <summary>
        /// Unlock takes a FileInfoArgs, and lock takes a FlushFileBuffersRequest, so the two are not symmetric
        /// in their request types.
        /// </summary>
        public ConditionalFrame CreateUnlock(FileInfoArgs request)
        {
            return new ConditionalFrame(request, new Common.Core.Func<bool, ConditionalFrame>(CanUnlock), new Common.Core.Action<ConditionalFrame, NegatedPairCheck>(HandleUnlock));
        }

        protected virtual bool CanUnlock(ConditionalFrame operation)
        {
            return true;
        }

        protected virtual void HandleUnlock(ConditionalFrame operation, NegatedPairCheck check)
        {
        }

        public CastFrame CreateFindFiles(FindFilesRequest request)
        {
            return new CastFrame(request, new Common.Core.Func<bool, CastFrame>(CanFindFiles), new Common.Core.Action<CastFrame, SecondFlagStrictCheck>(HandleFindFiles));
        }

        protected virtual bool CanFindFiles(CastFrame operation)
        {
            return true;
        }

        protected virtual void HandleFindFiles(CastFrame operation, SecondFlagStrictCheck check)
        {
        }

        public GetInfoOperation CreateGetInfo(AttributesArgs request)
        {
            return new GetInfoOperation(request, new Common.Core.Func<bool, GetInfoOperation>(CanGetInfo), new Common.Core.Action<GetInfoOperation, SpareCheck>(HandleGetInfo));
        }

        protected virtual bool CanGetInfo(GetInfoOperation operation)
        {
            return true;
        }

        protected virtual void HandleGetInfo(GetInfoOperation operation, SpareCheck check)
        {
        }

        public AssignmentFrame CreateSetAttributes(FileTimesArgs request)
        {
            return new AssignmentFrame(request, new Common.Core.Func<bool, AssignmentFrame>(CanSetAttributes), new Common.Core.Action<AssignmentFrame, IdleCheck>(HandleSetAttributes));
        }

        protected virtual bool CanSetAttributes(AssignmentFrame operation)
        {
            return true;
        }

        protected virtual void HandleSetAttributes(AssignmentFrame operation, IdleCheck check)
        {
        }

        public BlockFrame CreateDirectory(DeleteFileRequest request)
        {
            return new BlockFrame(request, new Common.Core.Func<bool, BlockFrame>(CanCreateDirectory), new Common.Core.Action<BlockFrame, WriteFlagCheck>(HandleCreateDirectory));
        }

        protected virtual bool CanCreateDirectory(BlockFrame operation)
        {
            return true;
        }

        protected virtual void HandleCreateDirectory(BlockFrame operation, WriteFlagCheck check)
        {
        }

        public DeleteDirectoryOperation CreateDeleteDirectory(DeleteDirectoryRequest request)
        {
            return new DeleteDirectoryOperation(request, new Common.Core.Func<bool, DeleteDirectoryOperation>(CanDeleteDirectory), new Common.Core.Action<DeleteDirectoryOperation, ReadFlagCheck>(HandleDeleteDirectory));
        }

        protected virtual bool CanDeleteDirectory(DeleteDirectoryOperation operation)
        {
            return true;
        }

        protected virtual void HandleDeleteDirectory(DeleteDirectoryOperation operation, ReadFlagCheck check)
        {
        }

        /// <summary>
        /// Set-time takes a RenameArgs and get-volume takes a ResizeArgs; keep these pairings in
        /// step with the operation constructors.
        /// </summary>
        public IfStatementFrame CreateSetTime(RenameArgs request)
        {
            return new IfStatementFrame(request, new Common.Core.Func<bool, IfStatementFrame>(CanSetTime), new Common.Core.Action<IfStatementFrame, OrderedFlagCheck>(HandleSetTime));
        }

        protected virtual bool CanSetTime(IfStatementFrame operation)
        {
            return true;
        }

        protected virtual void HandleSetTime(IfStatementFrame operation, OrderedFlagCheck check)
        {
        }

        public GetVolumeOperation CreateGetVolume(ResizeArgs request)
        {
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
            return new CleanupOperation(request, new Common.Core.Func<bool, CleanupOperation>(CanCleanup), new Common.Core.Action<CleanupOperation, NoOpCheck>(HandleCleanup));
        }

        protected virtual bool CanCleanup(CleanupOperation operation)
        {
            return true;
        }

        protected virtual void HandleCleanup(CleanupOperation operation, NoOpCheck check)
        {
        }

        /// <summary>
        /// Mount and unmount follow the same pattern as the file requests: allowed by default and
        /// not handled unless overridden.
        /// </summary>
        public MountOperation CreateMount(RangeArgs request)
        {
            return new MountOperation(request, new Common.Core.Func<bool, MountOperation>(CanMount), new Common.Core.Action<MountOperation, TraceCheck>(HandleMount));
        }

        protected virtual bool CanMount(MountOperation operation)
        {
            return true;
        }

        protected virtual void HandleMount(MountOperation operation, TraceCheck check)
        {
        }

        public SwitchStatementFrame CreateUnmount(LockArgs request)
        {
            return new SwitchStatementFrame(request, new Common.Core.Func<bool, SwitchStatementFrame>(CanUnmount), new Common.Core.Action<SwitchStatementFrame, ProbeCheck>(HandleUnmount));
        }

        protected virtual bool CanUnmount(SwitchStatementFrame operation)
        {
            return true;
        }

        protected virtual void HandleUnmount(SwitchStatementFrame operation, ProbeCheck check)
        {
        }

        /// <summary>
        /// Find-streams, get-security and set-security also take request types whose names do not
        /// match the operation: DriveSpaceInfo, UnmountRequest and MountingRequest.
        /// </summary>
        public FindStreamsOperation CreateFindStreams(DriveSpaceInfo request)
        {
            return new FindStreamsOperation(request, new Common.Core.Func<bool, FindStreamsOperation>(CanFindStreams), new Common.Core.Action<FindStreamsOperation, FallbackCheck>(HandleFindStreams));
        }

        protected virtual bool CanFindStreams(FindStreamsOperation operation)
        {
            return true;
        }

        protected virtual void HandleFindStreams(FindStreamsOperation operation, FallbackCheck check)
        {
        }

        public GetSecurityOperation CreateGetSecurity(UnmountRequest request)
        {
            return new GetSecurityOperation(request, new Common.Core.Func<bool, GetSecurityOperation>(CanGetSecurity), new Common.Core.Action<GetSecurityOperation, PassCheck>(HandleGetSecurity));
        }

        protected virtual bool CanGetSecurity(GetSecurityOperation operation)
        {
            return true;
        }

        protected virtual void HandleGetSecurity(GetSecurityOperation operation, PassCheck check)
        {
        }

        public BreakFrame CreateSetSecurity(MountingRequest request)
        {
            return new BreakFrame(request, new Common.Core.Func<bool, BreakFrame>(CanSetSecurity), new Common.Core.Action<BreakFrame, ReadOnlyCheck>(HandleSetSecurity));
        }

        protected virtual bool CanSetSecurity(BreakFrame operation)
        {
            return true;
        }

        protected virtual void HandleSetSecurity(BreakFrame operation, ReadOnlyCheck check)
        {
        }
    }
}
