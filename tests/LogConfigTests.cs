/*
 * Checks LogConfig's XML file through LogConfigUtility: a missing file is created with the
 * defaults, attributes and LogType elements are read back, Update writes changed values, and
 * malformed XML throws. The first test runs the example in a new folder, so the file is created
 * there and not beside the test binary.
 */
using System;
using System.IO;
using Xunit;

namespace Enterprise
{
    /// <summary>
    /// LogConfig.Default comes from LogConfig.xml beside the binary.
    /// </summary>
    public class LogConfigTests
    {
        [Fact]
        public void MissingFileIsWrittenWithTheDefaults()
        {
            string folder = Programs.NewFolder();
            using (var example = Programs.Start("Example", folder, null))
                Assert.True(example.WaitForExit(10000));

            Assert.Equal(LogConfigUtility.Serialize<LogConfig>(new LogConfig(), true), File.ReadAllText(Path.Combine(folder, "LogConfig.xml")));
        }

        [Fact]
        public void FileIsReadBackWithItsAttributesAndLogTypes()
        {
            LogConfig config = LogConfigUtility.Deserialize<LogConfig>(
                "<LogConfig xmlns=\"http://tempuri.org/LogConfig.xsd\" WriterPort=\"3051\" DailyLog=\"false\" LogDirectory=\"/tmp/logs\">"
                + "<LogType Name=\"Error\" Color=\"Red\" /><LogType Name=\"Info\" /></LogConfig>");

            Assert.Equal(3051, config.WriterPort);
            Assert.False(config.DailyLog);
            Assert.Equal("/tmp/logs", config.LogDirectory);
            // ReaderPort and ServiceAddress are absent from the XML, so they keep their defaults.
            Assert.Equal(2050, config.ReaderPort);
            Assert.Equal("127.0.0.1", config.ServiceAddress);
            // Info has no Color attribute and reads back as Black.
            Assert.Equal(new[] { "Error Red", "Info Black" }, config.LogTypes.ConvertAll(t => t.Name + " " + t.Color));
        }

        [Fact]
        public void UpdateWritesChangedValuesToTheFile()
        {
            // Adding one makes the value differ from what the file held, so a match proves Update
            // wrote it; LogConfig.Default stays changed for later tests in this process.
            int archivePeriod = LogConfig.Default.ArchivePeriod + 1;
            LogConfig.Default.ArchivePeriod = archivePeriod;
            LogConfig.Update();

            LogConfig written = LogConfigUtility.DeserializeFile<LogConfig>(Path.Combine(AppContext.BaseDirectory, "LogConfig.xml"));
            Assert.Equal(archivePeriod, written.ArchivePeriod);
        }

        [Fact]
        public void MalformedXmlThrowsInvalidOperationException()
        {
            // The root element is never closed.
            Assert.Throws<InvalidOperationException>(() => LogConfigUtility.Deserialize<LogConfig>("<LogConfig xmlns=\"http://tempuri.org/LogConfig.xsd\" WriterPort=\"2051\""));
        }
    }
}
