/*
 * Static logger that writes lines to a text file in the user's Personal folder. StartLogging sets
 * the path and deletes an old file; Log appends a line. Both do nothing while LoggingEnabled is
 * false.
 */
using System;
using System.IO;

namespace PRITAVIO
{
    public class Logger
    {
        private static bool LoggingEnabled = false;
        private static string LogPath;

        public static void StartLogging()
        {
            if (!LoggingEnabled) return;
            LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "mcaslog.txt");
            try
            {
                if (File.Exists(LogPath))
                {
                    // File errors are swallowed so that logging never stops the program.
                    File.Delete(LogPath); // delete any old logfile
                }
            }
            catch { }
        }

        public static void Log(string msg)
        {
            if (!LoggingEnabled) return;
            // Log writes nothing until StartLogging has set the path.
            if (LogPath == null) return;

            try
            {
                // The file is opened and closed for each message, so each line is on disk once Log
                // returns.
                using (StreamWriter sw = File.AppendText(LogPath))
                {
                    sw.WriteLine(msg);
                }
            }
            catch { }
        }
    }
}
