using System;
using System.Net;

namespace Enterprise
{
    /// <summary>
    /// Console viewer of the log service. With --all the earlier entries of the current log file
    /// are shown first; without it only new entries. Typed lines: clear empties the service's
    /// current log file, quit (or the end of input) ends the viewer.
    /// </summary>
    class LogViewer
    {
        static void Main(string[] args)
        {
            bool loadEarlierLogs = Array.IndexOf(args, "--all") >= 0;
            LogReader.Default.Start(loadEarlierLogs, Console.Write, IPAddress.Parse(LogConfig.Default.ServiceAddress));

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                if (line == "clear")
                    LogReader.Default.ClearCurrentLogFile();
            }
            LogReader.Default.Stop();
        }
    }
}
