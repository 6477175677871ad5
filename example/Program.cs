using System;

namespace Enterprise
{
    /// <summary>
    /// The library's example: an application that logs through Logger. Its entries go to the log
    /// service when one listens on WriterPort, and to the local log file in LogDirectory otherwise.
    /// </summary>
    class Example
    {
        static void Main(string[] args)
        {
            Logger.WriteInfo("Example started with {0} argument(s)", args.Length);
            Logger.Write(LogType.Warning, "Disk space is low");
            Logger.WriteIf(true, LogType.Debug, "Written, since the expression is true");
            Logger.WriteIf(false, LogType.Debug, "Not written, since the expression is false");
            try
            {
                throw new InvalidOperationException("Outer failure", new ArgumentException("Inner cause"));
            }
            catch (Exception ex)
            {
                Logger.Write(ex, "While running the example");
            }
            Logger.WriteTrace("Trace from {0}", "Main");

            Console.WriteLine(Logger.UseLogService() ? "Entries went to the log service." : "Entries went to the local log file.");
        }
    }
}
