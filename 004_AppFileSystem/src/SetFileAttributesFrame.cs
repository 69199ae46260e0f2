namespace App.FileSystem
{
    /// <summary>
    /// Frame for an AttributesArgs request, checked with SpareCheck; adds nothing to its base.
    /// </summary>
    public sealed class SetFileAttributesFrame : OperationFrame<SetFileAttributesFrame, AttributesArgs, SpareCheck>
    {
        public SetFileAttributesFrame(AttributesArgs request, Common.Core.Func<bool, SetFileAttributesFrame> approve, Common.Core.Action<SetFileAttributesFrame, SpareCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
