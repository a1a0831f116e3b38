namespace GESTimeLinePlayer.ViewModel
{
    /**
     * The play speeds the player steps through, slowest first.
     */
    public class PlaySpeedTable
    {
        private static readonly double[] speeds = { 0.25, 0.5, 1.0, 2.0, 4.0, 8.0 };

        // The next faster speed; the fastest stays.
        public double getNextSpeed(double currentSpeed)
        {
            foreach (double speed in speeds)
            {
                if (speed > currentSpeed)
                {
                    return speed;
                }
            }
            return speeds[speeds.Length - 1];
        }

        // The next slower speed; the slowest stays.
        public double getPrevSpeed(double currentSpeed)
        {
            for (int i = speeds.Length - 1; i >= 0; i--)
            {
                if (speeds[i] < currentSpeed)
                {
                    return speeds[i];
                }
            }
            return speeds[0];
        }
    }
}
