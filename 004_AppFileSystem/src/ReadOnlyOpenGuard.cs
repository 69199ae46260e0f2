/*
 * Allows a file open only when it asks for read access to an existing file without deletion on
 * close, and answers false to every other check it overrides. The unlock and find-files handlers
 * do nothing, so those operations get no extra handling here.
 */
namespace App.FileSystem {
    public sealed class ReadOnlyOpenGuard : FileOperationFactory {
        public ReadOnlyOpenGuard() {
        }

        /// <summary>
        /// Empty body: the frame and check pass through untouched.
        /// </summary>
        protected override void HandleUnlock(GetFileInformationFrame frame, NegatedPairCheck check) { }

        protected override void HandleFindFiles(FindFilesFrame frame, SecondFlagStrictCheck check) { }

        protected override bool CanOpen(CreateFileFrame frame) {
            // All three tests must hold, so Write or ReadWrite access, Create or OpenOrCreate
            // mode, or a DeleteOnClose flag each make this return false.
            if (frame.Request.Access == System.IO.FileAccess.Read && frame.Request.Mode == System.IO.FileMode.Open && (frame.Request.Options & System.IO.FileOptions.DeleteOnClose) == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This and every override below deny unconditionally, whatever the frame holds.
        /// </summary>
        protected override bool CanRead(CreateDirectoryFrame frame) { return false; }

        protected override bool CanDeleteDirectory(DeleteDirectoryOperation frame) { return false; }

        protected override bool CanCreateDirectory(DeleteFileFrame frame) { return false; }

        protected override bool CanLock(FlushFileBuffersFrame frame) { return false; }

        protected override bool CanSetTime(MoveFileFrame frame) { return false; }

        protected override bool CanCleanup(CleanupOperation frame) { return false; }

        protected override bool CanGetVolume(GetVolumeOperation frame) { return false; }

        protected override bool CanGetInfo(SetFileAttributesFrame frame) { return false; }

        protected override bool CanMove(EnumerateRequest frame) { return false; }
    }
}
