// Stand-in for NAudio's WaveIn: a microphone of the Windows winmm layer, which does not exist
// here. After StartRecording it raises DataAvailable every 100 ms with 100 ms of a steady 440 Hz
// tone in its WaveFormat (8, 16, 24 or 32-bit PCM) until StopRecording.
using System;
using System.Threading;

namespace NAudio.Wave
{
    /// <summary>
    /// Simulates a capture device: StartRecording starts a background thread that sleeps 100 ms,
    /// builds one piece with MakeTone and raises DataAvailable, and StopRecording clears the
    /// volatile flag and joins that thread. samplesMade keeps the tone's phase going across pieces
    /// and across recordings.
    /// </summary>
    public struct WaveInCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public class WaveIn : IDisposable
    {
        private const int PieceMillisecs = 100;
        private const double ToneHz = 440.0;

        private Thread recordThread;
        private volatile bool recording;
        private long samplesMade;

        public static int DeviceCount
        {
            get { return StandInDevices.Count; }
        }

        public static WaveInCapabilities GetCapabilities(int devNumber)
        {
            StandInDevices.CheckDeviceNumber(devNumber);
            return new WaveInCapabilities { ProductName = "Stand-in Input " + (devNumber + 1) };
        }

        public int DeviceNumber { get; set; }

        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 16, 1);

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public void StartRecording()
        {
            if (recording)
                throw new InvalidOperationException("Already recording");
            recording = true;
            recordThread = new Thread(RecordThread) { IsBackground = true, Name = "Stand-in WaveIn " + DeviceNumber };
            recordThread.Start();
        }

        /// <summary>
        /// No RecordingStopped event is raised here, unlike NAudio's WaveIn.
        /// </summary>
        public void StopRecording()
        {
            recording = false;
            Thread thread = recordThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            recordThread = null;
        }

        public void Dispose()
        {
            StopRecording();
        }

        private void RecordThread()
        {
            while (recording)
            {
                Thread.Sleep(PieceMillisecs);
                if (!recording)
                    return;

                byte[] piece = MakeTone();
                EventHandler<WaveInEventArgs> handler = DataAvailable;
                if (handler != null)
                    handler(this, new WaveInEventArgs(piece, piece.Length));
            }
        }

        /// <summary>
        /// 100 ms of the tone at half of full scale, the same sample in every channel, with the
        /// phase carried on from the last piece.
        /// </summary>
        private byte[] MakeTone()
        {
            WaveFormat format = WaveFormat;
            int bytesPerSample = format.BitsPerSample / 8;
            int frames = format.SampleRate * PieceMillisecs / 1000;
            byte[] piece = new byte[frames * format.Channels * bytesPerSample];
            int pos = 0;

            for (int f = 0; f < frames; f++)
            {
                double value = 0.5 * Math.Sin(2 * Math.PI * ToneHz * samplesMade / format.SampleRate);
                samplesMade++;

                for (int c = 0; c < format.Channels; c++)
                {
                    if (bytesPerSample == 1)
                    {
                        piece[pos++] = (byte)(128 + (int)(value * 127));
                        continue;
                    }

                    long full = (1L << (format.BitsPerSample - 1)) - 1;
                    long sample = (long)(value * full);
                    for (int b = 0; b < bytesPerSample; b++)
                    {
                        piece[pos++] = (byte)(sample >> (8 * b));
                    }
                }
            }
            return piece;
        }
    }
}
