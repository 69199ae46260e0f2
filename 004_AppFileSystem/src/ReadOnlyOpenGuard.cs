namespace App.FileSystem {
    public sealed class ReadOnlyOpenGuard : FileOperationFactory {
        public ReadOnlyOpenGuard() {
        }

        protected override void HandleUnlock(ConditionalFrame frame, NegatedPairCheck check) { }

        protected override void HandleFindFiles(CastFrame frame, SecondFlagStrictCheck check) { }

        protected override bool CanOpen(LiteralFrame frame) {
            if (frame.Request.Access == System.IO.FileAccess.Read && frame.Request.Mode == System.IO.FileMode.Open && (frame.Request.Options & System.IO.FileOptions.DeleteOnClose) == 0) {
                return true;
            }
            return false;
        }

        protected override bool CanRead(CallFrame frame) { return false; }

        protected override bool CanDeleteDirectory(DeleteDirectoryOperation frame) { return false; }

        protected override bool CanCreateDirectory(BlockFrame frame) { return false; }

        protected override bool CanLock(AttributeRequest frame) { return false; }

        protected override bool CanSetTime(IfStatementFrame frame) { return false; }

        protected override bool CanCleanup(CleanupOperation frame) { return false; }

        protected override bool CanGetVolume(GetVolumeOperation frame) { return false; }

        protected override bool CanGetInfo(GetInfoOperation frame) { return false; }

        protected override bool CanMove(EnumerateRequest frame) { return false; }
    }
}
