namespace App.FileSystem
{
    public sealed class MountOperation : OperationFrame<MountOperation, RangeArgs, TraceCheck>
    {
        public MountOperation(RangeArgs request, Common.Core.Func<bool, MountOperation> approve, Common.Core.Action<MountOperation, TraceCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
