// Stand-in for the maker's framework: how Windows starts an installed service.
namespace Common.WinInterop.WindowsService
{
    public enum ServiceStartType
    {
        Automatic,
        Manual,
        Disabled,
    }
}
