using System;
using System.Diagnostics;

namespace Sollemex.Utils
{
    /// <summary>
    /// A counter that Bump walks from MinValue to MaxValue and wraps back to MinValue.
    /// </summary>
    public class RangeCounter
    {
        private int minValue;
        private int maxValue;
        private int value;

        public RangeCounter() : this(0, 0)
        {
        }

        public RangeCounter(int minValue, int maxValue)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.value = minValue;
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public int MaxValue
        {
            get { return maxValue; }
        }

        /// <summary>
        /// Adds one, wrapping from MaxValue to MinValue, and returns the new Value.
        /// </summary>
        public int Bump()
        {
            value++;
            if (value > maxValue)
                value = minValue;
            return value;
        }
    }

    /// <summary>
    /// A closed range of ints, from one end to the other.
    /// </summary>
    public class Range
    {
        private int from;
        private int to;

        public Range(int from, int to)
        {
            this.from = from;
            this.to = to;
        }
    }

    /// <summary>
    /// Tells when an interval has passed since the last reset.
    /// </summary>
    public class TimeIntervalChecker
    {
        private int intervalInMillisecs;
        private Stopwatch clock = Stopwatch.StartNew();
        private long startMillisecs;

        public TimeIntervalChecker(int millisecs)
        {
            intervalInMillisecs = millisecs;
        }

        public int IntervalInMillisecs
        {
            get { return intervalInMillisecs; }
            set { intervalInMillisecs = value; }
        }

        public bool IsExpired
        {
            get { return clock.ElapsedMilliseconds - startMillisecs >= intervalInMillisecs; }
        }

        public void Reset()
        {
            startMillisecs = clock.ElapsedMilliseconds;
        }

        /// <summary>
        /// Times the next interval from the moment the last one expired, so pulses keep their
        /// pace however late they are checked.
        /// </summary>
        public void ResetFromLastExpireTime()
        {
            if (intervalInMillisecs <= 0)
            {
                Reset();
                return;
            }

            long elapsed = clock.ElapsedMilliseconds - startMillisecs;
            startMillisecs += (elapsed / intervalInMillisecs) * intervalInMillisecs;
        }
    }
}
