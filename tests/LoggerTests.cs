/*
 * Checks Logger by writing lines tagged with a fresh Guid and then searching the day's log file
 * for them, so text that other tests or runs left in the same file cannot satisfy an assertion.
 * DataTests uses LogText to see failures that DBUtilSQL logs instead of throwing.
 */
using System;
using System.IO;
using Xunit;

namespace PRIDETIX.Co.In.Infrastructure.Tests
{
    public class LoggerTests
    {
        // The daily file that Logger writes to, from the LogPath of App.config.
        public static string LogText()
        {
            // The path is relative, so it resolves against the test run's working directory, and
            // the date is in local time.
            string strFile = "TestLog_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            // A missing file gives an empty string, so the Contains assertions fail instead of
            // throwing.
            return File.Exists(strFile) ? File.ReadAllText(strFile) : "";
        }

        [Fact]
        public void Log_WritesTheLine_AndSkipsThreadAbort()
        {
            string strId = Guid.NewGuid().ToString();
            Logger objLogger = new Logger();
            objLogger.Log("", "path form " + strId);
            objLogger.Log("message form " + strId);
            // A message that starts with the thread-abort text is expected to be left out of the
            // file.
            objLogger.Log("Thread was being aborted. " + strId);

            string strLog = LogText();
            Assert.Contains("==> path form " + strId, strLog);
            Assert.Contains("==> message form " + strId, strLog);
            Assert.DoesNotContain("Thread was being aborted. " + strId, strLog);
        }

        [Fact]
        public void LogException_WritesExceptionAndInner_LogExceptionSql_ReturnsInner()
        {
            string strId = Guid.NewGuid().ToString();
            Exception objExc = new InvalidOperationException("outer " + strId, new ArgumentException("inner " + strId));
            Logger objLogger = new Logger();
            objLogger.LogException("", objExc, "source " + strId);

            string strLog = LogText();
            Assert.Contains("Inner Exception: inner " + strId, strLog);
            Assert.Contains("Exception Type: System.InvalidOperationException", strLog);
            Assert.Contains("Exception: outer " + strId, strLog);
            Assert.Contains("Source: source " + strId, strLog);
            // LogExceptionSql returns the inner exception's type, message and source run together
            // with no separators. The inner exception was never thrown, so its source part is
            // empty.
            Assert.Equal("Inner Exception Type: System.ArgumentExceptionInner Exception: inner " + strId + "Inner Source: ",
                objLogger.LogExceptionSql(objExc));
            // With no inner exception, it returns an empty string.
            Assert.Equal("", objLogger.LogExceptionSql(new Exception("no inner")));
        }

        [Fact]
        public void Trace_WritesTraceLine()
        {
            string strId = Guid.NewGuid().ToString();
            Logger objLogger = new Logger();
            objLogger.Trace("", "path form " + strId);
            objLogger.Trace("message form " + strId);

            string strLog = LogText();
            Assert.Contains("TRACE  ==> path form " + strId, strLog);
            Assert.Contains("TRACE  ==> message form " + strId, strLog);
        }
    }
}
