/*
 * Checks that CMTime converts to decimal seconds, and that sums and differences come out right
 * whether or not the two timescales match.
 */
using CMTimeManaged;
using Xunit;

namespace TimelinePlayer.Tests
{
    public class CMTimeTests
    {
        [Fact]
        public void ConvertsToSeconds()
        {
            // 1001 over a timescale of 30000 must equal exactly 1.001/30 seconds.
            Assert.Equal(1.001m / 30m, (decimal)new CMTime(1001, 30000));
        }

        [Fact]
        public void AddsAndSubtractsAcrossTimescales()
        {
            Assert.Equal(2.5m, (decimal)(new CMTime(1, 2) + new CMTime(2, 1)));
            Assert.Equal(-1.5m, (decimal)(new CMTime(1, 2) - new CMTime(2, 1)));
            // With equal timescales, the sum keeps timescale 10 and value 7.
            CMTime sameScale = new CMTime(3, 10) + new CMTime(4, 10);
            Assert.Equal(7, sameScale.value);
            Assert.Equal(10, sameScale.timescale);
        }
    }
}
