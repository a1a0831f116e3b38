/*
 * Holds an immutable time as value over timescale seconds, converts it to decimal seconds, and
 * adds or subtracts two times exactly.
 */
namespace CMTimeManaged
{
    /**
     * A rational time: value / timescale seconds.
     */
    public class CMTime
    {
        public CMTime(long value, int timescale)
        {
            this.value = value;
            this.timescale = timescale;
        }

        public long value { get; private set; }

        public int timescale { get; private set; }

        public static implicit operator decimal(CMTime time)
        {
            // Both 1001/30000 and 12500000/1000000 give their seconds here: about 0.0334 and 12.5.
            return (decimal)time.value / time.timescale;
        }

        public static CMTime operator +(CMTime a, CMTime b)
        {
            if (a.timescale == b.timescale)
            {
                return new CMTime(a.value + b.value, a.timescale);
            }
            // With different timescales the result uses their product and is not reduced: 1/2 +
            // 1/3 gives 5/6.
            return new CMTime(a.value * b.timescale + b.value * a.timescale, a.timescale * b.timescale);
        }

        public static CMTime operator -(CMTime a, CMTime b)
        {
            // Subtraction negates b's value and keeps its timescale, so it follows the addition
            // rules.
            return a + new CMTime(-b.value, b.timescale);
        }
    }
}
