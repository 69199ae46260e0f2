namespace App.FileSystem
{
    public sealed class CallFrame : OperationFrame<CallFrame, ReadRequest, LockedCheck>
    {
        public CallFrame(ReadRequest request, Common.Core.Func<bool, CallFrame> approve, Common.Core.Action<CallFrame, LockedCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
