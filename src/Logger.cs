/*
 * Formats log entries and sends them as UTF-8 text, either over one TCP connection to the log
 * service or, when that connection could not be made, to the local file through LogFileManager.
 * The static constructor connects once to ServiceAddress and WriterPort, and that choice holds for
 * the life of the process. Every public overload formats its text and passes it to BaseWrite,
 * which adds the time, type and Source. Exception overloads build their text first in
 * BaseExceptionWrite.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;

namespace Enterprise
{
    public static class Logger
    {
        static readonly Stream logServiceStream;
        static readonly bool useLogService = true;

        /// <summary>
        /// Process name, set before connecting so it is known even if the connection fails; written
        /// into every entry and assignable by callers.
        /// </summary>
        public static string Source;
        public static bool UseLogService()
        {
            return useLogService;
        }
        
        /// <summary>
        /// A failed connect is recorded and turns useLogService off. Both fields are readonly, so
        /// no later call reconnects.
        /// </summary>
        static Logger()
        {
            try
            {
                Source = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                TcpClient client = new TcpClient();
                client.Connect(LogConfig.Default.ServiceAddress, LogConfig.Default.WriterPort);
                logServiceStream = client.GetStream();
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in Logger static constructor!");
                useLogService = false;
            }
        }           

        /// <summary>
        /// Builds one entry. With DailyLog it is time, tab, type, space, tab, Source, tab, message,
        /// ¶ and CRLF, for example 14:03:05, Info, MyApp, hello. Without DailyLog the date in
        /// yyyy:MM:dd form and a space come first, and GetCurrentLogFile then leaves the date out
        /// of the file name. Errors are caught and recorded through LoggerEvent.
        /// </summary>
        static void BaseWrite(string type, string message)
        {
            try
            {
                string log;
                if (LogConfig.Default.DailyLog)
                {
                    log = string.Format("{0}{5}{1} {5}{3}{5}{2}¶{4}"
                        , System.DateTime.Now.ToString("HH:mm:ss")
                        , type
                        , message
                        , Logger.Source
                        , "\r\n"
                        , "\t");
                }
                else
                {
                    log = string.Format("{6} {0}{5}{1} {5}{3}{5}{2}¶{4}"
                        , System.DateTime.Now.ToString("HH:mm:ss")
                        , type
                        , message
                        , Logger.Source
                        , "\r\n"
                        , "\t"
                        , System.DateTime.Now.ToString("yyyy:MM:dd"));
                }

                // The whole entry is encoded into one buffer and written in one call.
                var buffer = Encoding.UTF8.GetBytes(log);
                if (useLogService && logServiceStream != null)
                {
                    // If this write fails, the error goes to LoggerEvent and the entry is not
                    // written to the local file. The lock keeps entries of several threads whole.
                    lock (logServiceStream)
                        logServiceStream.Write(buffer, 0, buffer.Length);
                }
                else
                    LogFileManager.Write(buffer, buffer.Length);
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in Logger.BaseWrite!");
            }
        }

        static void BaseWrite(LogType type, string message)
        {
            BaseWrite(type.ToString(), message);
        }

        /// <summary>
        /// The text is moreInfo, then each message from outer to inner exception, then the outer
        /// exception's stack trace, each on its own line. An empty moreInfo leaves an empty first
        /// line.
        /// </summary>
        static void BaseExceptionWrite(LogType type, Exception ex, string moreInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(moreInfo);
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine(e.Message);
            }
            sb.AppendLine(ex.StackTrace);
            BaseWrite(type, sb.ToString());
        }

        public static void Write(LogType type, string message)
        {
            BaseWrite(type, message);
        }

        /// <summary>
        /// string.Format runs before BaseWrite, so a bad format string or argument throws
        /// FormatException to the caller. The same holds for every format overload below.
        /// </summary>
        public static void Write(LogType type, string format, params object[] args)
        {
            BaseWrite(type, string.Format(format, args));
        }

        /// <summary>
        /// Skips both formatting and writing when expression is false.
        /// </summary>
        public static void WriteIf(bool expression, LogType type, string message)
        {
            if (expression)
                BaseWrite(type, message);
        }

        public static void WriteIf(bool expression, LogType type, string format, params object[] args)
        {
            if (expression)
                BaseWrite(type, string.Format(format, args));
        }

        /// <summary>
        /// Uses LogType.Exception with no extra text.
        /// </summary>
        public static void Write(Exception ex)
        {
            BaseExceptionWrite(LogType.Exception, ex, "");
        }

        public static void Write(Exception ex, string moreInfo)
        {
            BaseExceptionWrite(LogType.Exception, ex, moreInfo);
        }

        public static void Write(Exception ex, string moreInfoFormat, params object[] args)
        {
            BaseExceptionWrite(LogType.Exception, ex, string.Format(moreInfoFormat, args));
        }

        public static void Write(LogType type, Exception ex)
        {
            BaseExceptionWrite(type, ex, "");
        }

        public static void Write(LogType type, Exception ex, string moreInfoFormat, params object[] args)
        {
            BaseExceptionWrite(type, ex, string.Format(moreInfoFormat, args));
        }

        public static void Write(LogType type, Exception ex, string moreInfo)
        {
            BaseExceptionWrite(type, ex, moreInfo);
        }

        /// <summary>
        /// Accepts any type text, not only LogType names.
        /// </summary>
        public static void Write(string type, string message)
        {
            BaseWrite(type, message);
        }

        public static void Write(string type, string format, params object[] args)
        {
            BaseWrite(type, string.Format(format, args));
        }

        public static void WriteInfo(string format, params object[] args)
        {
            BaseWrite(LogType.Info, string.Format(format, args));
        }

        public static void WriteWarning(string format, params object[] args)
        {
            BaseWrite(LogType.Warning, string.Format(format, args));
        }

        public static void WriteDebug(string format, params object[] args)
        {
            BaseWrite(LogType.Debug, string.Format(format, args));
        }

        public static void WriteEnd(string format, params object[] args)
        {
            BaseWrite(LogType.End, string.Format(format, args));
        }

        public static void WriteStart(string format, params object[] args)
        {
            BaseWrite(LogType.Start, string.Format(format, args));
        }

        public static void WriteTodo(string format, params object[] args)
        {
            BaseWrite(LogType.Todo, string.Format(format, args));
        }

        public static void WriteError(string format, params object[] args)
        {
            BaseWrite(LogType.Error, string.Format(format, args));
        }

        public static void WriteImportant(string format, params object[] args)
        {
            BaseWrite(LogType.Important, string.Format(format, args));
        }

        public static void WriteCritical(string format, params object[] args)
        {
            BaseWrite(LogType.Critical, string.Format(format, args));
        }

        /// <summary>
        /// Adds one line per stack frame with its method, file name and line, starting with this
        /// method's own frame. It stops at the first frame without a file name, such as a frame
        /// with no debug symbols.
        /// </summary>
        public static void WriteTrace(string format, params object[] args)
        {
            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(true);
            
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format(format, args));
            foreach (var frame in trace.GetFrames())
            {
                string file = frame.GetFileName();
                if (string.IsNullOrEmpty(file))
                    break;
                sb.AppendLine(string.Format("at {0} in {1}:Line {2}", frame.GetMethod(), file, frame.GetFileLineNumber()));
            }

            BaseWrite(LogType.Trace, sb.ToString());
        }
        
    }
}
