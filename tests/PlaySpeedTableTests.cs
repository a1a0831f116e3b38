/*
 * Checks that PlaySpeedTable steps up or down one speed from normal speed and stays at its fastest
 * and slowest speeds.
 */
using GESTimeLinePlayer.ViewModel;
using Xunit;

namespace TimelinePlayer.Tests
{
    public class PlaySpeedTableTests
    {
        private readonly PlaySpeedTable table = new PlaySpeedTable();

        [Fact]
        public void StepsToTheNextSpeedEachWay()
        {
            Assert.Equal(2.0, table.getNextSpeed(1.0));
            Assert.Equal(0.5, table.getPrevSpeed(1.0));
        }

        [Fact]
        public void TheFastestAndTheSlowestStay()
        {
            double fastest = 1.0;
            double slowest = 1.0;
            // Twenty steps each way are taken to be enough to reach both ends of the table.
            for (int i = 0; i < 20; i++)
            {
                fastest = table.getNextSpeed(fastest);
                slowest = table.getPrevSpeed(slowest);
            }
            Assert.Equal(fastest, table.getNextSpeed(fastest));
            Assert.Equal(slowest, table.getPrevSpeed(slowest));
            // The slowest speed must stay positive, so stepping down never reaches zero or
            // reverses.
            Assert.True(fastest > 1.0 && slowest < 1.0 && slowest > 0);
        }
    }
}
