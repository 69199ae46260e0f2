// Stand-in for the maker's framework: Windows versions in release order; Windows 8.1 is 14.
namespace Common.WinInterop.Helpers
{
    public enum OSVersion
    {
        Unknown = 0,
        WindowsXP = 5,
        WindowsVista = 10,
        Windows7 = 12,
        Windows8 = 13,
        Windows8_1 = 14,
        Windows10 = 15,
    }
}
