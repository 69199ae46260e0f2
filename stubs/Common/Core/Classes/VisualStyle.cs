// Stand-in for the maker's framework: the visual styles a program can run in.
namespace Common.Core.Classes
{
    public enum VisualStyle
    {
        Default,
        WindowsMediaPlayer,
    }
}
