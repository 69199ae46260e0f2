// Stand-in for the maker's licensing framework: the argument of ConfigSource.SettingChanged.
using System;

namespace Common.Licensing
{
    public class SettingChangedArgs : EventArgs
    {
    }
}
