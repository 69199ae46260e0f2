namespace App.FileSystem
{
    public sealed class CastFrame : OperationFrame<CastFrame, FindFilesRequest, SecondFlagStrictCheck>
    {
        public CastFrame(FindFilesRequest request, Common.Core.Func<bool, CastFrame> approve, Common.Core.Action<CastFrame, SecondFlagStrictCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
