using Xunit;

namespace BrinoVio.Tests
{
    // The In/Out point boxes of the playback tab and the file editors show positions with
    // MHelpers.PosToString and read what the user typed back with MHelpers.ParsePos.
    public class MHelpersTests
    {
        [Fact]
        public void PositionTextRoundTripsAndReadsShortForms()
        {
            Assert.Equal("01:02:03.250", MHelpers.PosToString(3723.25));
            Assert.Equal(3723.25, MHelpers.ParsePos(MHelpers.PosToString(3723.25)), 3);
            // "1:02,5" reads as 1 min + 2.5 s = 62.5, with the comma taken as the decimal point.
            Assert.Equal(62.5, MHelpers.ParsePos("1:02,5"), 3);
            Assert.Equal(7.0, MHelpers.ParsePos(" 7 "), 3);
        }

        [Fact]
        public void TextThatHoldsNoPositionReadsAsZero()
        {
            Assert.Equal(0.0, MHelpers.ParsePos("abc"));
            // Four colon-separated parts hold no position, so this reads as zero.
            Assert.Equal(0.0, MHelpers.ParsePos("1:2:3:4"));
            Assert.Equal(0.0, MHelpers.ParsePos(""));
        }
    }
}
