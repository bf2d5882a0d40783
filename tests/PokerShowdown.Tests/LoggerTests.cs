using System.IO;
using PokerShowdown_BusinessLogic;
using Xunit;

namespace PokerShowdown.Tests
{
    [CollectionDefinition("Logger", DisableParallelization = true)]
    public class LoggerCollection
    {
    }

    /// <summary>
    /// The log that every scan writes to. Closing the process's logger ends logging, so this runs
    /// on its own, after the other tests.
    /// </summary>
    [Collection("Logger")]
    public class LoggerTests
    {
        [Fact]
        public void DisposingAnotherLoggerKeepsTheLogOpenAndClosingTheLoggerEndsItQuietly()
        {
            new Logger().Dispose();
            Logger.getInstance().Log("logged after another logger was disposed");

            using (StreamReader reader = new StreamReader(new FileStream(Logger.logfile_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                Assert.Contains("logged after another logger was disposed", reader.ReadToEnd());
            }

            Logger.getInstance().Close();
            Logger.getInstance().Log("logged after the logger was closed");
        }
    }
}
