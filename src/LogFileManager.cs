/*
 * Writes log entries to a local file when Logger cannot use the log service, and records the
 * library's own errors. One shared FileStream stays open on the current file. Write calls
 * CheckFileName first, which opens the file on first use and, with DailyLog, reopens it when the
 * day changes. A running byte count, reset by Open from the file's length, enforces the quota.
 */
using System;
using System.IO;

namespace Enterprise
{
    internal class LogFileManager
    {
        /// <summary>
        /// Day of month recorded by Open; -1 makes the first daily check open the file.
        /// </summary>
        private static int lastLogDay = -1;
        private static FileStream stream;
        /// <summary>
        /// Held around each use of stream, since CheckFileName closes it and opens another.
        /// </summary>
        private static readonly object streamLock = new object();
        /// <summary>
        /// Bytes in the current file: its length at Open plus each write since, checked against
        /// LogFileQuota.
        /// </summary>
        private static int logFileSize = 0;

        public static byte[] ReadFromBegining()
        {
            try
            {
                lock (streamLock)
                {
                    // Reads the whole current file from offset 0 under the lock; any failure, such
                    // as having no stream, returns null.
                    var size = (int)stream.Length;
                    var buffer = new byte[size + 1];
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.Read(buffer, 0, size);
                    return buffer;
                }
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in LogFileManager.ReadFromBegining!");
                return null;
            }
        }

        /// <summary>
        /// Appends to LoggerEventFile an entry of type Error with source Logger: timestamp, tab,
        /// Error, space, tab, Logger, tab, the text, ¶, CRLF. The text holds moreInfo, each message
        /// from outer to inner exception, and the outer stack trace. Every failure is swallowed by
        /// the empty catch.
        /// </summary>
        public static void LoggerEvent(Exception ex, string moreInfo)
        {
            try
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine(moreInfo);
                for (Exception e = ex; e != null; e = e.InnerException)
                {
                    sb.AppendLine(e.Message);
                }
                sb.AppendLine(ex.StackTrace);
                string log = string.Format("{0}{5}{1} {5}{3}{5}{2}¶{4}"
                    , System.DateTime.Now.ToString("yyyy:MM:dd HH:mm:ss")
                    , "Error"
                    , sb.ToString()
                    , "Logger"
                    , "\r\n"
                    , "\t");

                File.AppendAllText(Path.Combine(LogConfig.Default.LogDirectory, LogConfig.Default.LoggerEventFile), log);
            }
            catch { }
        }

        /// <summary>
        /// The entry is written only while the count is below the quota, so a file can pass the
        /// quota by one entry. For example, quota 100, count 90 and an entry of 20 give 110, and
        /// later entries are dropped.
        /// </summary>
        public static void Write(byte[] buffer, int length)
        {
            lock (streamLock)
            {
                CheckFileName();
                if (LogFileManager.logFileSize < LogConfig.Default.LogFileQuota)
                {
                    stream.Write(buffer, 0, length);
                    stream.Flush();
                    LogFileManager.logFileSize += length;
                }
            }
        }

        public static void Open()
        {
            try
            {
                string filePath = GetCurrentLogFile();
                if (File.Exists(filePath))
                {
                    // For an existing file, writing appends at its end and its length becomes the
                    // count, so the quota holds across restarts.
                    stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    stream.Seek(0, SeekOrigin.End);
                    LogFileManager.logFileSize = (int)new FileInfo(filePath).Length;
                }
                else
                {
                    stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    LogFileManager.logFileSize = 0;
                }

                LogFileManager.lastLogDay = System.DateTime.Now.Day;
            }
            catch (Exception ex)
            {
                LogFileManager.LoggerEvent(ex, "Error in LogFileManager.Open!");
            }
        }

        public static void Close()
        {
            if (stream != null)
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Closes first so the file can be deleted; Open then creates an empty file and sets the
        /// count to 0.
        /// </summary>
        public static void ClearLogFile()
        {
            Close();
            string filePath = GetCurrentLogFile();
            File.Delete(filePath);
            Open();
        }

        /// <summary>
        /// With DailyLog, reopens whenever the day of month differs from lastLogDay. Without it,
        /// opens only while stream is null, and nothing in this class sets it back to null.
        /// </summary>
        static void CheckFileName()
        {
            if (LogConfig.Default.DailyLog)
            {
                if (LogFileManager.lastLogDay != System.DateTime.Now.Day)
                {
                    Close();
                    Open();
                }
            }

            if (!LogConfig.Default.DailyLog && stream == null)
            {
                Open();
            }
        }

        /// <summary>
        /// Builds LogFileName, then the date in yyyy-MM-dd form when DailyLog is set, then .log,
        /// under LogDirectory, creating the directory first. For example, logger without DailyLog
        /// gives logger.log.
        /// </summary>
        public static string GetCurrentLogFile()
        {
            if (!Directory.Exists(LogConfig.Default.LogDirectory))
            {
                Directory.CreateDirectory(LogConfig.Default.LogDirectory);
            }

            return Path.Combine(LogConfig.Default.LogDirectory, string.Format("{1}{0}.log", LogConfig.Default.DailyLog ? System.DateTime.Now.ToString("yyyy-MM-dd") : string.Empty, LogConfig.Default.LogFileName));
        }

    }
}
