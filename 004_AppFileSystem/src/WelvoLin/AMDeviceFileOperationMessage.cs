/*
 * Lists file operation message kinds; Unknown, valued zero, is any unset field's default.
 */
namespace WelvoLin
{
  public enum AMDeviceFileOperationMessage
  {
    Unknown,
    FakeFileCreated,
    FakeFileDeleted
  }
}
