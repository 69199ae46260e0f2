// Stand-in for the maker's framework lock: the .NET reader/writer lock under the framework's name.
namespace Common.WinInterop.Synchronization
{
    public class ReaderWriterLockSlim : System.Threading.ReaderWriterLockSlim
    {
        public ReaderWriterLockSlim()
        {
        }

        public ReaderWriterLockSlim(LockRecursionPolicy recursionPolicy)
            : base((System.Threading.LockRecursionPolicy)recursionPolicy)
        {
        }
    }
}
