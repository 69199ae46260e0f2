// Stand-in for the maker's framework (Common.WinInterop.Imaging): the image formats a conversion can produce.
namespace Common.WinInterop.Imaging
{
    public enum KnownPresentaionImageFormats
    {
        jpg = 0,
        png = 1,
    }
}
