/*
 * Tests the file-backed ExceptionLog both directly and through the static OperateLog registry. A
 * write must produce one line of the form timestamp, content and account, separated by " | ", and
 * empty content must produce no line. ClearLog must drop only the lines whose timestamp lies in
 * the given range, and ClearAll must empty the file.
 */
using System;
using System.IO;
using System.Text;
using MES.InterfaceOpen;
using Xunit;

namespace MES.InterfaceOpen.Tests
{
    public class LogTests
    {
        private static string NewFile()
        {
            return Path.Combine(Path.GetTempPath(), "mes-log-" + Guid.NewGuid().ToString("N") + ".txt");
        }

        [Fact]
        public void WriteGoesToTheRegisteredLogOneLineEach()
        {
            string file = NewFile();
            OperateLog.RegisteLog(new ExceptionLog(file));
            // Each line break in the content is expected to become a space, so "\r\n" turns into
            // two spaces and the entry stays on one line behind a "String:" prefix.
            OperateLog.Write("line one\r\nline two", "host");
            // Nothing may be written for this empty call, which the single-line assertion below
            // checks.
            OperateLog.Write("");

            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            Assert.Single(lines);
            string[] items = lines[0].Split(new[] { " | " }, StringSplitOptions.None);
            Assert.Equal(3, items.Length);
            Assert.True(DateTime.Now - DateTime.Parse(items[0]) < TimeSpan.FromMinutes(1));
            Assert.Equal("String:line one  line two", items[1]);
            // The account depends on the static login state left by other tests, and an empty
            // account is written as "(Not Login)".
            Assert.Equal(Loginer.CurrentUser.Account == "" ? "(Not Login)" : Loginer.CurrentUser.Account ?? "", items[2]);
        }

        [Fact]
        public void ClearLogRemovesTheRangeAndClearAllEverything()
        {
            string file = NewFile();
            // The third line shows that the end of the range counts as inside, so it is removed.
            // The last line's date is also inside the range, yet it is kept because it splits into
            // more than three fields.
            File.WriteAllLines(file, new[]
            {
                "2026-01-01 08:00:00 | before | admin",
                "2026-01-05 08:00:00 | inside | admin",
                "2026-01-07 00:00:00 | on the end | admin",
                "2026-01-10 08:00:00 | after | admin",
                "2026-01-05 09:00:00 | a | b | admin",
            }, Encoding.UTF8);
            ExceptionLog log = new ExceptionLog(file);

            log.ClearLog(new DateTime(2026, 1, 3), new DateTime(2026, 1, 7));
            Assert.Equal(new[]
            {
                "2026-01-01 08:00:00 | before | admin",
                "2026-01-10 08:00:00 | after | admin",
                "2026-01-05 09:00:00 | a | b | admin",
            }, File.ReadAllLines(file, Encoding.UTF8));

            log.ClearAll();
            Assert.Equal("", File.ReadAllText(file));
        }
    }
}
