namespace App.FileSystem
{
    /// <summary>
    /// Frame for a CreateDirectoryRequest, checked with LockedCheck; adds nothing to its base.
    /// </summary>
    public sealed class CreateDirectoryFrame : OperationFrame<CreateDirectoryFrame, CreateDirectoryRequest, LockedCheck>
    {
        public CreateDirectoryFrame(CreateDirectoryRequest request, Common.Core.Func<bool, CreateDirectoryFrame> approve, Common.Core.Action<CreateDirectoryFrame, LockedCheck> handle)
            : base(request, approve, handle)
        {
        }
    }
}
