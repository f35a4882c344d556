// Stand-in for NAudio's Mp3FileReader, which decodes MP3 through the Windows ACM codec that does
// not exist here. It hands each frame on to NLayer's managed MPEG decoder instead.
using System;

using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : Mp3FileReaderBase
    {
        public Mp3FileReader(string mp3FileName)
            : base(mp3FileName, mp3Format => new NLayerFrameDecompressor(mp3Format))
        {
        }
    }

    /// <summary>
    /// Decodes NAudio's MP3 frames with NLayer into 32-bit float samples.
    /// </summary>
    internal class NLayerFrameDecompressor : IMp3FrameDecompressor
    {
        private readonly MpegFrameDecoder decoder = new MpegFrameDecoder();
        private readonly FrameData frameData = new FrameData();

        public NLayerFrameDecompressor(WaveFormat mp3Format)
        {
            OutputFormat = WaveFormat.CreateIeeeFloatWaveFormat(mp3Format.SampleRate, mp3Format.Channels);
        }

        public WaveFormat OutputFormat { get; private set; }

        public int DecompressFrame(Mp3Frame frame, byte[] dest, int destOffset)
        {
            frameData.Frame = frame;
            return decoder.DecodeFrame(frameData, dest, destOffset);
        }

        public void Reset()
        {
            decoder.Reset();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One NAudio frame as NLayer reads it: the header fields, then the bits after the header and
    /// the optional CRC.
    /// </summary>
    internal class FrameData : IMpegFrame
    {
        private Mp3Frame frame;
        private int bitPosition;

        public Mp3Frame Frame
        {
            set
            {
                frame = value;
                Reset();
            }
        }

        public int SampleRate { get { return frame.SampleRate; } }
        public int SampleRateIndex { get { return (frame.RawData[2] >> 2) & 0x3; } }
        public int FrameLength { get { return frame.FrameLength; } }
        public int BitRate { get { return frame.BitRate; } }
        public int BitRateIndex { get { return frame.BitRateIndex; } }
        public MpegChannelMode ChannelMode { get { return (MpegChannelMode)(int)frame.ChannelMode; } }
        public int ChannelModeExtension { get { return frame.ChannelExtension; } }
        public int SampleCount { get { return frame.SampleCount; } }
        public bool HasCrc { get { return frame.CrcPresent; } }
        public bool IsCopyrighted { get { return frame.Copyright; } }
        /// <summary>
        /// NLayer's decoder never reads this; NAudio hands on only frames whose header it parsed.
        /// </summary>
        public bool IsCorrupted { get { return false; } }

        public NLayer.MpegVersion Version
        {
            get
            {
                switch (frame.MpegVersion)
                {
                    case NAudio.Wave.MpegVersion.Version1: return NLayer.MpegVersion.Version1;
                    case NAudio.Wave.MpegVersion.Version2: return NLayer.MpegVersion.Version2;
                    case NAudio.Wave.MpegVersion.Version25: return NLayer.MpegVersion.Version25;
                    default: return NLayer.MpegVersion.Unknown;
                }
            }
        }

        public NLayer.MpegLayer Layer
        {
            get
            {
                switch (frame.MpegLayer)
                {
                    case NAudio.Wave.MpegLayer.Layer1: return NLayer.MpegLayer.LayerI;
                    case NAudio.Wave.MpegLayer.Layer2: return NLayer.MpegLayer.LayerII;
                    case NAudio.Wave.MpegLayer.Layer3: return NLayer.MpegLayer.LayerIII;
                    default: return NLayer.MpegLayer.Unknown;
                }
            }
        }

        public void Reset()
        {
            bitPosition = (frame.CrcPresent ? 6 : 4) * 8;
        }

        /// <summary>
        /// The next bits, most significant first, or -1 past the end of the frame.
        /// </summary>
        public int ReadBits(int bitCount)
        {
            byte[] data = frame.RawData;
            if (bitCount < 1 || bitCount > 32 || bitPosition + bitCount > data.Length * 8)
                return -1;

            int value = 0;
            for (int i = 0; i < bitCount; i++)
            {
                int bit = (data[bitPosition >> 3] >> (7 - (bitPosition & 7))) & 1;
                value = (value << 1) | bit;
                bitPosition++;
            }
            return value;
        }
    }
}
