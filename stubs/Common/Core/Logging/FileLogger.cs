// Stand-in for the maker's framework: a program's text log, named for the program, in the folder
// of Paths.LogLocation; it opens at once and shares the file, so a second logger of the same
// program appends to it too.
using System.IO;
using Common.WinInterop.Logging;

namespace Common.Core.Logging
{
    public class FileLogger : LoggerToTextFile
    {
        private readonly string path;

        public FileLogger(string logName)
            : base(GetPath(logName))
        {
            path = GetPath(logName);
            Open();
        }

        private static string GetPath(string logName)
        {
            return Path.Combine(Path.GetDirectoryName(Paths.LogLocation), logName + ".log");
        }

        public override bool Open()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                logWriter = TextWriter.Synchronized(new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete)) { AutoFlush = true });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
