using System;
using System.Diagnostics;
using System.IO;

namespace EvlaNia.Helpers
{
    public static class LogHelper
    {
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
        private static readonly object FileLock = new object();

        /// <summary>
        /// Trace output only, for following the program while debugging.
        /// </summary>
        public static void WriteLine(string message)
        {
            Debug.WriteLine($"{DateTime.Now:HH:mm:ss} {message}");
        }

        /// <summary>
        /// Kept in log.txt beside the executable; a log that cannot be written is skipped.
        /// </summary>
        public static void Warning(string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} WARNING {message}";
            Debug.WriteLine(line);
            try
            {
                lock (FileLock)
                    File.AppendAllText(LogPath, line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
