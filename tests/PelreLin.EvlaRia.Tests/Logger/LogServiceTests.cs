/*
 * Writes a warning and an error through LogService, then reads the log file back to check that
 * both arrived with the level and the "caller - message" layout. The file path is derived from the
 * entry assembly's name: an entry assembly named X gives logs\X.log under the base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PelreLin.EvlaRia.Logger;
using Xunit;

namespace PelreLin.EvlaRia.Tests.Logger
{
    /// <summary>
    /// Runs alone: the first calls of other tests reconfigure log4net at the same time, which can drop a line.
    /// </summary>
    [CollectionDefinition(nameof(LogServiceTests), DisableParallelization = true)]
    [Collection(nameof(LogServiceTests))]
    public class LogServiceTests
    {
        [Fact]
        public void WritesToTheLogFileNamedByItsConfig()
        {
            // A fresh Guid makes the message unique, so Single below finds this run's line even if
            // the file keeps lines from earlier runs.
            var message = "hello " + Guid.NewGuid();
            LogService.Warn(nameof(WritesToTheLogFileNamedByItsConfig), message);
            LogService.Error("caller", "failed", new InvalidOperationException("boom"));

            var name = Assembly.GetEntryAssembly().GetName().Name;
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", name + ".log");
            string text;
            // FileShare.ReadWrite lets the file be opened while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            // Only the warning line is checked for its level; the error and its exception text are
            // searched in the whole file, since an exception can span several lines.
            var line = text.Split('\n').Single(l => l.Contains(message));
            Assert.Contains("WARN", line);
            Assert.Contains(nameof(WritesToTheLogFileNamedByItsConfig) + " - " + message, line);
            Assert.Contains("caller - failed", text);
            Assert.Contains("boom", text);
        }
    }
}
