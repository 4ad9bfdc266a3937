/*
 * Exercises IniFileRW against a real file in a fresh temporary folder. The tests cover writing and
 * reading values across sections, deleting a key by writing null, emptying the file, and reaching
 * the same file through a Windows-style path with different letter case. Each test gets its own
 * instance from NewIni, which creates the folder before the constructor runs.
 */
using System;
using System.IO;
using MES.InterfaceOpen;
using Xunit;

namespace MES.InterfaceOpen.Tests
{
    public class IniFileRWTests
    {
        /// <summary>
        /// The GUID makes the folder unique to each test-class instance, and xUnit builds a new
        /// instance for every test, so no two tests share a file; the "Config" segment is what the
        /// last test rewrites in another case.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mes-ini-" + Guid.NewGuid().ToString("N"), "Config");

        private IniFileRW NewIni()
        {
            Directory.CreateDirectory(_dir);
            return new IniFileRW(Path.Combine(_dir, "MES.ini"));
        }

        [Fact]
        public void WriteThenReadValuesInTwoSections()
        {
            IniFileRW ini = NewIni();
            ini.IniWriteValue("LoginWindow", "User", "guest");
            ini.IniWriteValue("SQLServer", "Server", "127.0.0.1,14330");
            ini.IniWriteValue("LoginWindow", "DataSetID", "normal");
            // Writing User a second time replaces its value in place, so User still comes before
            // DataSetID in the ordered checks below.
            ini.IniWriteValue("LoginWindow", "User", "admin");

            // Section and key names are matched without regard to case, and a missing key reads
            // back as an empty string rather than null.
            Assert.Equal("admin", ini.IniReadValue("loginwindow", "USER"));
            Assert.Equal("normal", ini.IniReadValue("LoginWindow", "DataSetID"));
            Assert.Equal("127.0.0.1,14330", ini.IniReadValue("SQLServer", "Server"));
            Assert.Equal("", ini.IniReadValue("SQLServer", "Missing"));
            Assert.Equal(new[] { "LoginWindow", "SQLServer" }, ini.IniReadSection());
            Assert.Equal(new[] { "User=admin", "DataSetID=normal" }, ini.IniReadSectionValue("LoginWindow"));
            Assert.Empty(ini.IniReadSectionValue("Missing"));
        }

        [Fact]
        public void NullValueDeletesTheKeyAndOtherLinesStay()
        {
            IniFileRW ini = NewIni();
            // The comment line, the blank line and the order of lines must all survive both writes
            // unchanged.
            File.WriteAllText(ini.IniPath, "; settings\r\n[A]\r\nx=1\r\ny=2\r\n\r\n[B]\r\nz=3\r\n");
            ini.IniWriteValue("A", "x", null);
            // A new key is expected after the section's last key and before the blank line that
            // separates it from section B.
            ini.IniWriteValue("A", "w", "4");

            Assert.Equal("; settings\r\n[A]\r\ny=2\r\nw=4\r\n\r\n[B]\r\nz=3\r\n", File.ReadAllText(ini.IniPath));
        }

        [Fact]
        public void CreateIniFileEmptiesTheFile()
        {
            IniFileRW ini = NewIni();
            ini.IniWriteValue("A", "x", "1");
            ini.CreateIniFile();

            Assert.Equal("", File.ReadAllText(ini.IniPath));
            Assert.Empty(ini.IniReadSection());
        }

        [Fact]
        public void WindowsPathWithAnotherCaseReachesTheSameFile()
        {
            NewIni().IniWriteValue("SQLServer", "UserID", "mes");
            // The folder and file names get a different case and the separators become
            // backslashes, so on a case-sensitive system the class itself has to map this path to
            // the file written above.
            IniFileRW windows = new IniFileRW(_dir.Replace("Config", "CONFIG").Replace('/', '\\') + "\\mes.INI");

            Assert.Equal("mes", windows.IniReadValue("SQLServer", "UserID"));
        }
    }
}
