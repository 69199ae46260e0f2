// Stand-in for the maker's framework: names of the shared error entries.
namespace Common.Core.Data
{
    public enum ErrorsDictNames
    {
        InstallingProcessError,
    }
}
