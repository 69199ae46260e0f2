// Stand-in for the maker's framework: the current user's name without its domain.
using System;

namespace Common.WinInterop.Helpers
{
    public static class UserInfo
    {
        public static string ShortUserName
        {
            get { return Environment.UserName; }
        }
    }
}
