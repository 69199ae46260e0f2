// Stand-in for the maker's framework: role checks of the current Windows user.
using System.Security.Principal;

namespace Common.WinInterop.Helpers
{
    public static class WindowsUsersHelper
    {
        public static bool IsCurrentUserInRole(WindowsBuiltInRole role)
        {
            try
            {
                using (var identity = WindowsIdentity.GetCurrent())
                    return new WindowsPrincipal(identity).IsInRole(role);
            }
            catch
            {
                return false;
            }
        }
    }
}
