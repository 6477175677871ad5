using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Enterprise
{
    /// <summary>
    /// Runs the programs built beside the tests, each from a folder of its own with its own
    /// LogConfig.xml, since Logger and LogConfig set themselves up once per process.
    /// </summary>
    static class Programs
    {
        /// <summary>
        /// What one run of the example writes, in Logger's layout with DailyLog set.
        /// </summary>
        public static readonly string ExampleEntries = Entry("Info", "Example started with 0 argument\\(s\\)")
            + Entry("Warning", "Disk space is low")
            + Entry("Debug", "Written, since the expression is true")
            + Entry("Exception", "While running the example\nOuter failure\nInner cause\n   at Enterprise\\.Example\\.Main[^¶]*")
            + Entry("Trace", "Trace from Main\nat [^¶]*Program\\.cs:Line [^¶]*");

        static string Entry(string type, string message)
        {
            return "\\d\\d:\\d\\d:\\d\\d\\t" + type + " \\tExample\\t" + message + "¶\\r\\n";
        }

        public static Process Start(string name, string folder, string configAttributes)
        {
            foreach (string file in new[] { name, name + ".dll", name + ".pdb", name + ".deps.json", name + ".runtimeconfig.json", "Enterprise.dll", "Enterprise.pdb" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            if (configAttributes != null)
                File.WriteAllText(Path.Combine(folder, "LogConfig.xml"), "<LogConfig xmlns=\"" + LogConfigUtility.SchemaNamespace + "\" " + configAttributes + " />");
            return Process.Start(new ProcessStartInfo(Path.Combine(folder, name)) { WorkingDirectory = folder, RedirectStandardOutput = true });
        }

        /// <summary>
        /// Runs the example to its end and returns what it printed.
        /// </summary>
        public static string RunExample(string configAttributes)
        {
            using Process example = Start("Example", NewFolder(), configAttributes);
            string output = example.StandardOutput.ReadToEnd();
            Assert.True(example.WaitForExit(10000));
            return output;
        }

        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("enterprise-tests-").FullName;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string DailyLogFile(string logDirectory)
        {
            return Path.Combine(logDirectory, "logger" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        }

        public static int Count(string text, string pattern)
        {
            return Regex.Matches(text, pattern).Count;
        }

        /// <summary>
        /// Waits up to five seconds for the condition; false when it never held.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }
    }
}
