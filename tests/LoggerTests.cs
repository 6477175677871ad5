using System.IO;
using System.Linq;
using Xunit;

namespace Enterprise
{
    /// <summary>
    /// An application whose Logger finds nothing on WriterPort writes to the local log file.
    /// </summary>
    public class LoggerTests
    {
        readonly string logDirectory = Path.Combine(Programs.NewFolder(), "logs");

        [Fact]
        public void ApplicationLogsToLocalFileWhenNoServiceListens()
        {
            string output = Programs.RunExample($"LogDirectory=\"{logDirectory}\" WriterPort=\"{Programs.FreePort()}\"");

            Assert.Equal("Entries went to the local log file.\n", output);
            Assert.Matches("^" + Programs.ExampleEntries + "$", File.ReadAllText(Programs.DailyLogFile(logDirectory)));
        }

        [Fact]
        public void WithoutDailyLogTheDateLeadsEachEntryAndTheQuotaDropsLaterEntries()
        {
            Programs.RunExample($"LogDirectory=\"{logDirectory}\" WriterPort=\"{Programs.FreePort()}\" DailyLog=\"false\" LogFileQuota=\"1\"");

            // The quota is checked before each write, so the first entry still goes in.
            Assert.Equal(new[] { "logger.log" }, Directory.GetFiles(logDirectory, "logger*").Select(Path.GetFileName));
            Assert.Matches(@"^\d{4}:\d\d:\d\d \d\d:\d\d:\d\d\tInfo \tExample\tExample started with 0 argument\(s\)¶\r\n$", File.ReadAllText(Path.Combine(logDirectory, "logger.log")));
        }
    }
}
