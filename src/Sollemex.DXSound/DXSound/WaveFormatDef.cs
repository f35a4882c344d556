/*
 * Serializable description of a wave format, defaulting to 2 channels and 16-bit samples at 48000
 * Hz, with a readable label and a copy method.
 */
using System;

using Sollemex.DXSoundBase;

namespace Sollemex.DXSound
{
    [Serializable]
    public class WaveFormatDef
    {
        private int channels = 2;
        public int Channels
        {
            get { return this.channels; }
            set { this.channels = value; }
        }
        private int bitDepth = 16;
        public int BitDepth
        {
            get { return this.bitDepth; }
            set { this.bitDepth = value; }
        }

        private int sampleRate = 48000;
        public int SampleRate
        {
            get { return this.sampleRate; }
            set { this.sampleRate = value; }
        }

        public WaveFormatDef()
        {
        }


        public override string ToString()
        {
            // Uses entry channels - 1 of channelsNames, so 2 channels uses index 1, and channels
            // must be 1 or more. The result is e.g. "48000Hz 16 bit " plus that name.
            return sampleRate.ToString() + "Hz " + bitDepth.ToString()
                + " bit " + SoundDXManager.channelsNames[channels - 1];
        }

        public Object Clone()
        {
            // All fields are ints, so the shallow copy is fully independent of the source.
            return MemberwiseClone();
        }

    }
}
