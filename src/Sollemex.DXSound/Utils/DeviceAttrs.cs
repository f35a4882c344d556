using System;

namespace Sollemex.Utils
{
    /// <summary>
    /// One audio device: its system and user (logical) names, ids, driver GUID and volume.
    /// </summary>
    [Serializable]
    public class DeviceAttrs : IIdentify
    {
        public string SystemName = "";
        public string LogicalName = "";
        public int DeviceId;
        public int DeviceIndex;
        public string DriverGuid = "";
        public bool Enabled;
        public bool IsProcessed;
        public bool IsInitialized;

        private int id2;
        /// <summary>
        /// 0 to 1000.
        /// </summary>
        private int volume = 1000;

        public int Id2
        {
            get { return id2; }
            set { id2 = value; }
        }

        public int Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public int VolumeInPercent
        {
            get { return volume / 10; }
        }

        /// <summary>
        /// The logical name.
        /// </summary>
        public string Name
        {
            get { return LogicalName; }
            set { LogicalName = value; }
        }

        public override string ToString()
        {
            return LogicalName;
        }
    }
}
