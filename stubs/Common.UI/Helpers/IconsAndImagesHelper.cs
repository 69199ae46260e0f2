// Stand-in for the maker's framework: the running program's icon, which each program keeps as
// the resource Images/Icons/<assembly name>.png.
using System;
using System.Reflection;

namespace Common.UI.Helpers
{
    public static class IconsAndImagesHelper
    {
        public static Uri GetApplicationIconUri()
        {
            string name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name;
            return new Uri("pack://application:,,,/" + name + ";component/Images/Icons/" + name + ".png");
        }
    }
}
