using System;
using System.Collections.Generic;

namespace Sollemex.Utils
{
    /// <summary>
    /// A time span shown in words, such as "5 min" or "1 hr 2 min 5 sec". Zero parts are left out
    /// unless the switches ask for them.
    /// </summary>
    public class TimeSpanMod
    {
        public const long OneMilliSecInSystemTicks = TimeSpan.TicksPerMillisecond;

        private TimeSpan time;
        private bool showSecondsAlways;
        private bool showMinutesAlways;
        private bool showMilliseconds;

        public TimeSpanMod(long ticks)
        {
            time = new TimeSpan(ticks);
        }

        public bool ShowSecondsAlways
        {
            get { return showSecondsAlways; }
            set { showSecondsAlways = value; }
        }

        public bool ShowMinutesAlways
        {
            get { return showMinutesAlways; }
            set { showMinutesAlways = value; }
        }

        public bool ShowMilliseconds
        {
            get { return showMilliseconds; }
            set { showMilliseconds = value; }
        }

        public void SetTime(int millisecs)
        {
            time = new TimeSpan(millisecs * OneMilliSecInSystemTicks);
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            int hours = (int)time.TotalHours;

            if (hours != 0)
                parts.Add(hours.ToString() + " hr");
            if (time.Minutes != 0 || showMinutesAlways)
                parts.Add(time.Minutes.ToString() + " min");

            string seconds = time.Seconds.ToString();
            if (showMilliseconds)
                seconds += "." + time.Milliseconds.ToString("000");
            if (time.Seconds != 0 || showSecondsAlways || parts.Count == 0
                || (showMilliseconds && time.Milliseconds != 0))
                parts.Add(seconds + " sec");

            return string.Join(" ", parts.ToArray());
        }
    }
}
