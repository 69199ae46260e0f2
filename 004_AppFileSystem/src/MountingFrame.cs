namespace App.FileSystem
{
    /// <summary>
    /// Frame for a MountingRequest, checked with ReadOnlyCheck; adds nothing to its base.
    /// </summary>
    public sealed class MountingFrame : OperationFrame<MountingFrame, MountingRequest, ReadOnlyCheck>
    {
        public MountingFrame(MountingRequest request, Common.Core.Func<bool, MountingFrame> approve, Common.Core.Action<MountingFrame, ReadOnlyCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
