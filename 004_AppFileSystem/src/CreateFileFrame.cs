namespace App.FileSystem
{
    /// <summary>
    /// Frame for an OpenRequest, checked with QuadFlagCheck; adds nothing to its base.
    /// </summary>
    public sealed class CreateFileFrame : OperationFrame<CreateFileFrame, OpenRequest, QuadFlagCheck>
    {
        public CreateFileFrame(OpenRequest request, Common.Core.Func<bool, CreateFileFrame> approve, Common.Core.Action<CreateFileFrame, QuadFlagCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
