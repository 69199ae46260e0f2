namespace App.FileSystem
{
    public sealed class CallFrame : OperationFrame<CallFrame, CreateDirectoryRequest, LockedCheck>
    {
        public CallFrame(CreateDirectoryRequest request, Common.Core.Func<bool, CallFrame> approve, Common.Core.Action<CallFrame, LockedCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
