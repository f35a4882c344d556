// Stand-in: shared settings of the stand-in audio devices (WaveOut, WaveIn) that replace the
// Windows winmm devices, which do not exist here. STANDIN_AUDIO_DEVICES sets how many devices of
// each kind there are (2 when unset).
using System;

namespace NAudio.Wave
{
    internal static class StandInDevices
    {
        public static int Count
        {
            get
            {
                int count;
                string setting = Environment.GetEnvironmentVariable("STANDIN_AUDIO_DEVICES");
                if (setting != null && int.TryParse(setting, out count) && count >= 0)
                    return count;
                return 2;
            }
        }

        public static void CheckDeviceNumber(int devNumber)
        {
            if (devNumber < 0 || devNumber >= Count)
                throw new ArgumentOutOfRangeException("devNumber", "No stand-in device " + devNumber);
        }
    }
}
