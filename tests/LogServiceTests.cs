using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Enterprise
{
    /// <summary>
    /// The log service, started from a folder of its own on free ports, with the applications that
    /// log to it and a LogReader that views and clears its log file.
    /// </summary>
    public class LogServiceTests : IDisposable
    {
        readonly string logFile;
        readonly string writerConfig;
        readonly int readerPort = Programs.FreePort();
        readonly Process service;

        public LogServiceTests()
        {
            string folder = Programs.NewFolder();
            int writerPort = Programs.FreePort();
            logFile = Programs.DailyLogFile(Path.Combine(folder, "logs"));
            writerConfig = $"WriterPort=\"{writerPort}\"";
            service = Programs.Start("LogService", folder, $"LogDirectory=\"{Path.Combine(folder, "logs")}\" {writerConfig} ReaderPort=\"{readerPort}\"");
            // The service prints its one line once it listens.
            Assert.StartsWith("Log service on writer port", service.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            service.Kill(true);
            service.WaitForExit();
            service.Dispose();
        }

        string LogFileText()
        {
            using var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete));
            return reader.ReadToEnd();
        }

        [Fact]
        public void ServiceKeepsTheEntriesOfEachApplicationUnchanged()
        {
            Assert.Equal("Entries went to the log service.\n", Programs.RunExample(writerConfig));
            // The first application's connection has closed; the next one is still taken.
            Assert.Equal("Entries went to the log service.\n", Programs.RunExample(writerConfig));

            Assert.True(Programs.WaitFor(() => Programs.Count(LogFileText(), "Trace from Main") == 2));
            Assert.Matches("^(" + Programs.ExampleEntries + "){2}$", LogFileText());
        }

        [Fact]
        public void ReaderGetsEarlierEntriesOnlyWhenAskedAndClearsTheFile()
        {
            LogConfig.Default.ReaderPort = readerPort;
            Programs.RunExample(writerConfig);
            Assert.True(Programs.WaitFor(() => Programs.Count(LogFileText(), "Trace from Main") == 1));

            StringBuilder received = new StringBuilder();
            LogReader.Default.Start(true, log => { lock (received) received.Append(log); }, IPAddress.Loopback);
            Programs.RunExample(writerConfig);
            Assert.True(Programs.WaitFor(() => { lock (received) return Programs.Count(received.ToString(), Programs.ExampleEntries) == 2; }));
            LogReader.Default.Stop();

            StringBuilder later = new StringBuilder();
            LogReader.Default.Start(false, log => { lock (later) later.Append(log); }, IPAddress.Loopback);
            Programs.RunExample(writerConfig);
            Assert.True(Programs.WaitFor(() => { lock (later) return Programs.Count(later.ToString(), "Trace from Main") == 1; }));
            Assert.Matches("^" + Programs.ExampleEntries + "$", later.ToString());

            LogReader.Default.ClearCurrentLogFile();
            Assert.True(Programs.WaitFor(() => new FileInfo(logFile) is { Exists: true, Length: 0 }));

            // The end of the stream ends the read loop; reading on would overflow the stack.
            service.Kill(true);
            service.WaitForExit();
            Thread.Sleep(1000);
            LogReader.Default.Stop();
        }

        [Fact]
        public void ASecondStartKeepsOneReadLoopAndStopInTheCallbackEndsIt()
        {
            LogConfig.Default.ReaderPort = readerPort;
            StringBuilder received = new StringBuilder();
            int running = 0;
            bool overlapped = false;
            LogReader.LogCallback callback = log =>
            {
                overlapped |= Interlocked.Increment(ref running) > 1;
                lock (received)
                {
                    // The first chunk is held while the second example's entries come in.
                    if (received.Length == 0)
                        Thread.Sleep(1000);
                    received.Append(log);
                    // Stop while the read completes: the loop ends instead of reading on a closed stream.
                    if (Programs.Count(received.ToString(), "Trace from Main") == 2)
                        LogReader.Default.Stop();
                }
                Interlocked.Decrement(ref running);
            };
            LogReader.Default.Start(false, callback, IPAddress.Loopback);
            LogReader.Default.Start(false, callback, IPAddress.Loopback);
            Programs.RunExample(writerConfig);
            Assert.True(Programs.WaitFor(() => running == 1));
            Programs.RunExample(writerConfig);

            Assert.True(Programs.WaitFor(() => { lock (received) return Programs.Count(received.ToString(), Programs.ExampleEntries) == 2; }));
            Assert.False(overlapped);
            // The read that Stop ended fails now, while this test still runs.
            Thread.Sleep(500);
        }
    }
}
