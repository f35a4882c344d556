using System;

namespace Sollemex.WaveCruncher
{
    /// <summary>
    /// Playback drivers: Cruncher plays through the MediaPlayer buffer, NAudio through the NAudio
    /// buffer.
    /// </summary>
    public enum SoundDriver { Cruncher = 0, NAudio = 1 };
}
