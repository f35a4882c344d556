using System;

namespace Sollemex.Utils
{
    public enum Severity { Error, Warning1 };

    public enum Direction { Up, Down };

    /// <summary>
    /// Indexes SSUtils.audioDriverNames.
    /// </summary>
    public enum AudioDriverType { MediaPlayer = 0, NAudio = 1 };

    /// <summary>
    /// Formats for SSUtils.GetFormattedTime, passed as int.
    /// </summary>
    public static class PositionDisplayFormat
    {
        public const int Terse = 1;
    }

    /// <summary>
    /// An int value kept in a list, such as a device index.
    /// </summary>
    public class NameIntValuePair
    {
        public int IntValue;

        public NameIntValuePair(int intValue)
        {
            IntValue = intValue;
        }
    }

    /// <summary>
    /// An external program a cue can start; kept in SoundDXManager.extPrograms.
    /// </summary>
    [Serializable]
    public class ExternalProgram
    {
    }
}
