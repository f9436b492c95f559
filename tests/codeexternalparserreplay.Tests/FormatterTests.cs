/*
 * Checks Formatter's text for durations and for counts shown with their share of a total.
 */
using Xunit;

namespace codeexternalparserreplay.Tests
{
    public class FormatterTests
    {
        /// <summary>
        /// Apart from 999 ms, each value is 1.5 of the next unit: 1500 ms is 1.5sec, 90000 ms is
        /// 1.5min and 5400000 ms is 1.5hours.
        /// </summary>
        [Theory]
        [InlineData(999, "999ms")]
        [InlineData(1500, "1.5sec")]
        [InlineData(90000, "1.5min")]
        [InlineData(5400000, "1.5hours")]
        public void FormatsTimeInTheLargestFittingUnit(int milliseconds, string expected)
        {
            Assert.Equal(expected, Formatter.GetTime(milliseconds));
        }

        /// <summary>
        /// A zero total gives 0% rather than an error. 1 of 200000 is 0.0005%, so it shows as below
        /// 0,001%, written with a decimal comma.
        /// </summary>
        [Theory]
        [InlineData(1, 4, "1 (25%)")]
        [InlineData(0, 0, "0 (0%)")]
        [InlineData(1, 200000, "1 (< 0,001%)")]
        public void FormatsCountWithItsPercentage(int count, int totalCount, string expected)
        {
            Assert.Equal(expected, Formatter.GetCount(count, totalCount));
        }
    }
}
