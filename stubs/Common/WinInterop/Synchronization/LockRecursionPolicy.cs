// Stand-in for the maker's framework: whether a ReaderWriterLockSlim may be entered again by its holder.
namespace Common.WinInterop.Synchronization
{
    public enum LockRecursionPolicy
    {
        NoRecursion = System.Threading.LockRecursionPolicy.NoRecursion,
        SupportsRecursion = System.Threading.LockRecursionPolicy.SupportsRecursion,
    }
}
