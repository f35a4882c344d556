using System;
using NAudio;
using NAudio.Wave;

namespace Sollemex.DXSound
{
    /// <summary>
    /// Holds attributes of a Naudio Play operation
    /// that should be stored after playback
    /// is finished
    /// </summary>
    public class NAMediaAttrs
    {
        /// <summary>
        /// Public fields are filled in during playback and read once playback has ended. An
        /// OutputDevice of -1 means no device has been recorded.
        /// </summary>
        public int BufferSize = 0;
        public TimeSpan NaturalDuration = new TimeSpan(0);
        public string SoundFile = "";
        public string Name = "";
        public int OutputDevice = -1;

    }
}
