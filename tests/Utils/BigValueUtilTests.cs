/*
 * Checks that Add adds the delta to the last number in the text and keeps its zero padding ("0099"
 * + 1 gives "0100") and its fraction digits ("L1.5" + 0.25 gives "L1.75"). Text with no digits,
 * including an empty string, comes back unchanged.
 */
using Utils;
using Xunit;

namespace Tests.Utils
{
    public class BigValueUtilTests
    {
        [Theory]
        [InlineData("SN-0099-A", 1, "SN-0100-A")]
        [InlineData("L1.25", 1, "L2.25")]
        [InlineData("A3", 0.5, "A3.5")]
        [InlineData("L1.5", 0.25, "L1.75")]
        [InlineData("A1", 0.00001, "A1.00001")]
        [InlineData("no digits", 1, "no digits")]
        [InlineData("", 1, "")]
        public void AddChangesTheLastNumberInTheText(string text, double delta, string expected)
        {
            Assert.Equal(expected, new BigValueUtil().Add(text, delta));
        }
    }
}
