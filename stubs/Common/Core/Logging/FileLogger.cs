// Stand-in for the maker's framework: a program's text log, named for the program, in the folder
// of Paths.LogLocation; it opens at once.
using System.IO;
using Common.WinInterop.Logging;

namespace Common.Core.Logging
{
    public class FileLogger : LoggerToTextFile
    {
        public FileLogger(string logName)
            : base(Path.Combine(Path.GetDirectoryName(Paths.LogLocation), logName + ".log"))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Paths.LogLocation));
            Open();
        }
    }
}
