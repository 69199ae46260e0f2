namespace App.FileSystem
{
    /// <summary>
    /// Frame for a ResizeArgs request, checked with SharedFlagPairCheck; adds nothing to its base.
    /// </summary>
    public sealed class GetVolumeOperation : OperationFrame<GetVolumeOperation, ResizeArgs, SharedFlagPairCheck>
    {
        public GetVolumeOperation(ResizeArgs request, Common.Core.Func<bool, GetVolumeOperation> approve, Common.Core.Action<GetVolumeOperation, SharedFlagPairCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
