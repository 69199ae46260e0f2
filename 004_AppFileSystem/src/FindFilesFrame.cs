namespace App.FileSystem
{
    /// <summary>
    /// Frame for a FindFilesRequest, checked with SecondFlagStrictCheck; adds nothing to its base.
    /// </summary>
    public sealed class FindFilesFrame : OperationFrame<FindFilesFrame, FindFilesRequest, SecondFlagStrictCheck>
    {
        public FindFilesFrame(FindFilesRequest request, Common.Core.Func<bool, FindFilesFrame> approve, Common.Core.Action<FindFilesFrame, SecondFlagStrictCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
