using System;

namespace Sollemex.Utils
{
    /// <summary>
    /// When a script or step runs: from its start time until its end date.
    /// </summary>
    [Serializable]
    public class Schedule : ICloneable
    {
        private DateTime startTime = DateTime.Now;
        private DateTime endDate = DateTime.Now.AddYears(50);

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }

        public string GetDescription()
        {
            return "Start " + startTime.ToString("g") + ", End " + endDate.ToString("d");
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
