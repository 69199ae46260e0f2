// Stand-in for the maker's framework: prepares a web link before it is opened. The maker's
// decoration of links is not known, so the link is handed on as it is.
namespace Common.WinInterop.Helpers
{
    public static class LinkHelper
    {
        public static string PrepareLink(string link)
        {
            return link;
        }
    }
}
