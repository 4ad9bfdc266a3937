/*
 * Checks two Globals helpers against fixed inputs: both long date format constants must print a
 * 24-hour time, and RemoveInjection must strip characters first and only then cut to the length
 * limit, where a limit of zero means no cut.
 */
using System;
using MES.InterfaceOpen;
using Xunit;

namespace MES.InterfaceOpen.Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void LongDateFormatsKeepTheAfternoon()
        {
            // An afternoon hour is used so that a 12-hour pattern would print 03 instead of 15 and
            // fail the comparison.
            DateTime afternoon = new DateTime(2026, 12, 14, 15, 4, 5);
            Assert.Equal("2026-12-14 15:04:05", afternoon.ToString(Globals.DEF_DATE_LONG_FORMAT));
            Assert.Equal("2026-12-14 15:04:05", afternoon.ToString(Globals.DEF_LONE_DATE_FORMAT));
        }

        [Fact]
        public void RemoveInjectionStripsInOrderThenCuts()
        {
            // Worked case: the quote, the at sign and the lowercase "0x" are dropped, which leaves
            // "ab1F", and the limit of 3 then cuts that to "ab1".
            Assert.Equal("ab1", Globals.RemoveInjection("a'b@0x1F", 3));
            // dropping the quote forms a "0x" that is then removed; "0X" stays
            Assert.Equal("12", Globals.RemoveInjection("0'x12", 0));
            Assert.Equal("0X12", Globals.RemoveInjection("0X12", 10));
        }

        [Fact]
        public void RemoveInjectionWithZeroLimitKeepsTheWholeText()
        {
            string text = new string('a', 5000);
            Assert.Equal(text, Globals.RemoveInjection(text, 0));
        }
    }
}
