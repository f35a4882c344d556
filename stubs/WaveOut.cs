// Stand-in for NAudio's WaveOut: a sound card output of the Windows winmm layer, which does not
// exist here. After Play it reads its provider on its own thread at the provider's real-time byte
// rate. When STANDIN_AUDIO_OUT names a folder, what the device plays, scaled by its Volume, is
// written there as out<DeviceNumber>.wav from Init to Stop or Dispose.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace NAudio.Wave
{
    /// <summary>
    /// Simulates an output device: Play starts a background thread that reads pieces of
    /// DesiredLatency / NumberOfBuffers milliseconds, at least 10 ms and one block (300 / 2 = 150
    /// ms, which is 26460 bytes at 44.1 kHz 16-bit stereo), then sleeps until the Stopwatch reaches
    /// the play time of all bytes read so far. The thread ends when PlaybackState leaves Playing or
    /// Read returns 0, and Pause and Stop join it. Volume scales only the 16-bit PCM and 32-bit
    /// float copies written to the file.
    /// </summary>
    public struct WaveOutCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public class WaveOut : IWavePlayer
    {
        private IWaveProvider provider;
        private WaveFileWriter writer;
        private Thread playThread;
        private volatile PlaybackState playbackState = PlaybackState.Stopped;
        private float volume = 1.0f;

        public static int DeviceCount
        {
            get { return StandInDevices.Count; }
        }

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            StandInDevices.CheckDeviceNumber(devNumber);
            return new WaveOutCapabilities { ProductName = "Stand-in Output " + (devNumber + 1) };
        }

        /// <summary>
        /// -1 is the default device.
        /// </summary>
        public int DeviceNumber { get; set; } = -1;

        public int DesiredLatency { get; set; } = 300;

        public int NumberOfBuffers { get; set; } = 2;

        public float Volume
        {
            get { return volume; }
            // Values outside 0 to 1 are clamped here, whereas NAudio's WaveOut throws
            // ArgumentOutOfRangeException.
            set { volume = Math.Max(0f, Math.Min(1f, value)); }
        }

        public PlaybackState PlaybackState
        {
            get { return playbackState; }
        }

        public WaveFormat OutputWaveFormat
        {
            get { return provider == null ? null : provider.WaveFormat; }
        }

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            if (waveProvider == null)
                throw new ArgumentNullException("waveProvider");
            provider = waveProvider;

            string folder = Environment.GetEnvironmentVariable("STANDIN_AUDIO_OUT");
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
                writer = new WaveFileWriter(Path.Combine(folder, "out" + DeviceNumber + ".wav"), provider.WaveFormat);
            }
        }

        public void Play()
        {
            if (provider == null)
                throw new InvalidOperationException("Must call Init first");
            if (playbackState == PlaybackState.Playing)
                return;

            WaitForPlayThread();
            playbackState = PlaybackState.Playing;
            playThread = new Thread(PlayThread) { IsBackground = true, Name = "Stand-in WaveOut " + DeviceNumber };
            playThread.Start();
        }

        public void Pause()
        {
            if (playbackState == PlaybackState.Playing)
            {
                playbackState = PlaybackState.Paused;
                WaitForPlayThread();
            }
        }

        public void Stop()
        {
            if (playbackState != PlaybackState.Stopped)
            {
                playbackState = PlaybackState.Stopped;
                WaitForPlayThread();
                RaisePlaybackStopped();
            }
            CloseWriter();
        }

        public void Dispose()
        {
            Stop();
        }

        private void PlayThread()
        {
            WaveFormat format = provider.WaveFormat;
            int pieceMillisecs = Math.Max(DesiredLatency / Math.Max(NumberOfBuffers, 1), 10);
            int pieceBytes = format.AverageBytesPerSecond * pieceMillisecs / 1000;
            pieceBytes -= pieceBytes % format.BlockAlign;
            pieceBytes = Math.Max(pieceBytes, format.BlockAlign);

            byte[] buffer = new byte[pieceBytes];
            long bytesPlayed = 0;
            Stopwatch clock = Stopwatch.StartNew();

            while (playbackState == PlaybackState.Playing)
            {
                int read = provider.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    playbackState = PlaybackState.Stopped;
                    RaisePlaybackStopped();
                    return;
                }

                WriteScaled(buffer, read, format);
                bytesPlayed += read;

                long dueMillisecs = bytesPlayed * 1000 / format.AverageBytesPerSecond;
                long wait = dueMillisecs - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
        }

        private void WriteScaled(byte[] buffer, int count, WaveFormat format)
        {
            lock (this)
            {
                if (writer == null)
                    return;

                byte[] scaled = new byte[count];
                Buffer.BlockCopy(buffer, 0, scaled, 0, count);
                float gain = volume;

                if (format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16)
                {
                    for (int i = 0; i + 1 < count; i += 2)
                    {
                        short sample = (short)(BitConverter.ToInt16(scaled, i) * gain);
                        scaled[i] = (byte)sample;
                        scaled[i + 1] = (byte)(sample >> 8);
                    }
                }
                else if (format.Encoding == WaveFormatEncoding.IeeeFloat && format.BitsPerSample == 32)
                {
                    for (int i = 0; i + 3 < count; i += 4)
                    {
                        byte[] sample = BitConverter.GetBytes(BitConverter.ToSingle(scaled, i) * gain);
                        Buffer.BlockCopy(sample, 0, scaled, i, 4);
                    }
                }
                writer.Write(scaled, 0, count);
            }
        }

        private void WaitForPlayThread()
        {
            Thread thread = playThread;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join();
            playThread = null;
        }

        private void RaisePlaybackStopped()
        {
            EventHandler<StoppedEventArgs> handler = PlaybackStopped;
            if (handler != null)
                handler(this, new StoppedEventArgs(null));
        }

        private void CloseWriter()
        {
            lock (this)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
    }
}
