/*
 * Tests for the logs class. They check that each message is written as a parsable time followed by
 * ": " and the text, and that a per-message logger appends. They also check that leave stops
 * writing, that directory creation skips the final file name, that readLogConfig re-enables
 * logging after a failed write, and that the default name is built from namespace, class and
 * creation time.
 */
using System;
using System.IO;
using LogsSpace;
using Xunit;

namespace LogsSpace.Tests
{
    public class LogsTests
    {
        /// <summary>
        /// The log path is GetTempPath() joined to the name with no separator added, so the
        /// expected paths hold only if GetTempPath ends in one.
        /// </summary>
        static string LogFile(logs logger, string name)
        {
            return logger.GetTempPath() + name + ".log";
        }

        [Fact]
        public void OneHandleWritesEachMessageAsTimeAndText()
        {
            logs logger = new logs("test_onehandle", true);
            logger.log("first");
            logger.log("second");
            logger.leave();

            string[] lines = File.ReadAllLines(LogFile(logger, "test_onehandle"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": first", lines[0]);
            Assert.EndsWith(": second", lines[1]);
            // What remains after cutting ": first" must parse as a date, or DateTime.Parse throws
            // and fails the test.
            DateTime.Parse(lines[0].Substring(0, lines[0].Length - ": first".Length));
        }

        [Fact]
        public void PerMessageLoggerAppendsAndNewLoggerStartsEmpty()
        {
            logs logger = new logs("test_permessage", false);
            string path = LogFile(logger, "test_permessage");
            logger.log("one");
            logger.log("two");
            Assert.Equal(2, File.ReadAllLines(path).Length);

            // A new logger with the same name and false must leave no file, even though two lines
            // were written before.
            new logs("test_permessage", false);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void LogAfterLeaveOnOneHandleWritesNothing()
        {
            logs logger = new logs("test_afterleave", true);
            logger.leave();
            logger.log("dropped");
            logger.log("dropped too");

            // FileInfo.Length throws if the file is missing, so the file must exist yet hold zero
            // bytes.
            Assert.Equal(0, new FileInfo(LogFile(logger, "test_afterleave")).Length);
        }

        [Fact]
        public void CreateDirectoryRecursivelyStopsAtTheFileName()
        {
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            logs logger = new logs("test_createdir", false);

            Assert.True(logger.CreateDirectoryRecursively(root + "\\a\\b\\file.log"));

            Assert.True(Directory.Exists(Path.Combine(root, "a", "b")));
            Assert.False(File.Exists(Path.Combine(root, "a", "b", "file.log")));
            Assert.False(Directory.Exists(Path.Combine(root, "a", "b", "file.log")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void ReadLogConfigTurnsLoggingBackOn()
        {
            logs logger = new logs("test_config", false);
            string path = LogFile(logger, "test_config");
            string config = logger.GetTempPath() + "briveria.cfg";

            // A directory at the log path makes this write fail; "dropped" still being absent
            // after the delete shows that the failure switched logging off.
            Directory.CreateDirectory(path);
            logger.log("fails");
            Directory.Delete(path);
            logger.log("dropped");
            Assert.False(File.Exists(path));

            // The finally removes the config even if readLogConfig throws, so it cannot outlive
            // the test.
            File.WriteAllText(config, "file\n");
            try
            {
                logger.readLogConfig();
            }
            finally
            {
                File.Delete(config);
            }
            logger.log("written");
            string[] lines = File.ReadAllLines(path);
            Assert.Single(lines);
            Assert.EndsWith(": written", lines[0]);
        }
    }

    public class LogsNameTests
    {
        [Fact]
        public void DefaultNameIsNamespaceClassAndTime()
        {
            DateTime before = DateTime.Now;
            logs logger = new logs();
            DateTime after = DateTime.Now;
            logger.log("named");

            int found = 0;
            // The name has one-second resolution and the clock may tick during construction. With
            // before at 10:00:00.9 and after at 10:00:01.1, the stamps checked are 095959, 100000
            // and 100001.
            for (DateTime t = before.AddSeconds(-1); t <= after.AddSeconds(1); t = t.AddSeconds(1))
            {
                string path = logger.GetTempPath() + "LogsSpace.Tests_LogsNameTests_" + t.ToString("yyyyMMddHHmmss") + ".log";
                if (File.Exists(path))
                {
                    found++;
                    File.Delete(path);
                }
            }
            Assert.Equal(1, found);
        }
    }
}
