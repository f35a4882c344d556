using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using NAudio.Wave;
using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Xunit;

// The library keeps its settings in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sollemex.Tests
{
    /// <summary>
    /// Does what a host program does before it uses the library, and makes the test's files.
    /// </summary>
    internal static class Host
    {
        public static readonly List<string> Messages = new List<string>();

        /// <summary>
        /// Registers the message handlers, acquires the devices, builds the output groups and sets
        /// a reference list holding the items, after putting the shared settings back to their
        /// defaults.
        /// </summary>
        public static SoundList Join(params SoundItem[] items)
        {
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_DEVICES", null);
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_OUT", null);
            SoundDXManager.ApplyVolumeAsMasterControl = true;
            SoundDXManager.ApplyVolumeFromDevice = false;
            SoundDXManager.FindIsCaseSensitive = true;
            SoundDXManager.IsMuted = false;
            SoundDXManager.DeviceTryDefaultAsAlternate = true;
            SoundDXManager.AutoFadeOutOnStop = false;
            SoundDXManager.AutoFadeOutOnPause = false;

            lock (Messages) { Messages.Clear(); }
            SoundDXManager.MessageUICallbackHandler = (message, severity, log) => { lock (Messages) { Messages.Add(message); } };
            NAudioManager.MessageUICallbackHandler = (message, severity, log) => { lock (Messages) { Messages.Add(message); } };

            NAudioManager.DevicesAcquire();
            SoundDXManager.DeviceAttrsListSet(NAudioManager.deviceAttrsList);
            SoundDXManager.OutputGroupsGetNewList();

            SoundList list = new SoundList();
            list.AddSoundItems(new List<SoundItem>(items));
            list.SoundItemsReindex();
            SoundDXManager.ReferenceSoundList = list;
            return list;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sollemex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A 440 Hz tone at half of full scale, 16-bit mono at 8000 Hz.
        /// </summary>
        public static string WriteWav(string folder, string name, int millisecs)
        {
            string path = Path.Combine(folder, name);
            using (WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
            {
                WriteTone(writer, millisecs);
            }
            return path;
        }

        public static string WriteAiff(string folder, string name, int millisecs)
        {
            string path = Path.Combine(folder, name);
            using (AiffFileWriter writer = new AiffFileWriter(path, new WaveFormat(8000, 16, 1)))
            {
                WriteTone(writer, millisecs);
            }
            return path;
        }

        public static SoundItem Item(string soundFile)
        {
            SoundItem item = new SoundItem();
            item.SoundFile = soundFile;
            return item;
        }

        public static bool MessagesContain(string text)
        {
            lock (Messages)
            {
                return Messages.Exists(m => m.Contains(text));
            }
        }

        /// <summary>
        /// The largest absolute sample, on the 16-bit scale, of a wave file the stand-in devices
        /// wrote: of one channel, or of all with -1.
        /// </summary>
        public static int Peak(string wavFile, int channel = -1)
        {
            int peak = 0;
            ReadSamples(wavFile, (index, channels, sample) =>
            {
                if (channel == -1 || index % channels == channel)
                    peak = Math.Max(peak, (int)Math.Abs(sample * 32767));
            });
            return peak;
        }

        /// <summary>
        /// How long, in milliseconds, a wave file the stand-in devices wrote is audible: from its
        /// first to its last sample above a tenth of full scale.
        /// </summary>
        public static double AudibleMillisecs(string wavFile)
        {
            long first = -1, last = -1;
            WaveFormat format = ReadSamples(wavFile, (index, channels, sample) =>
            {
                if (Math.Abs(sample) > 0.1f)
                {
                    if (first == -1)
                        first = index;
                    last = index;
                }
            });
            return first == -1 ? 0 : (last - first + 1) * 1000.0 / format.Channels / format.SampleRate;
        }

        /// <summary>
        /// Hands each sample of a wave file on, with its index over all channels and the number of
        /// channels, and returns the file's format.
        /// </summary>
        private static WaveFormat ReadSamples(string wavFile, Action<long, int, float> visit)
        {
            using (WaveFileReader reader = new WaveFileReader(wavFile))
            {
                int channels = reader.WaveFormat.Channels;
                ISampleProvider samples = reader.ToSampleProvider();
                float[] buffer = new float[channels * 1024];
                long index = 0;
                int read;
                while ((read = samples.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < read; i++, index++)
                        visit(index, channels, buffer[i]);
                }
                return reader.WaveFormat;
            }
        }

        /// <summary>
        /// Answers the next modal form the test opens, as a user would, once it is shown.
        /// </summary>
        public static void AnswerNextDialog(Action<Form> answer)
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count == 0)
                    return;
                timer.Stop();
                Form form = Application.OpenForms[Application.OpenForms.Count - 1];
                try
                {
                    answer(form);
                }
                catch (Exception)
                {
                    // A dialog the test could not answer is closed, so the test fails rather than hangs.
                    form.Close();
                }
            };
            timer.Start();
        }

        public static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        private static void WriteTone(Stream writer, int millisecs)
        {
            int count = 8000 * millisecs / 1000;
            byte[] data = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                short sample = (short)(16383 * Math.Sin(2 * Math.PI * 440 * i / 8000));
                data[2 * i] = (byte)sample;
                data[2 * i + 1] = (byte)(sample >> 8);
            }
            writer.Write(data, 0, data.Length);
        }
    }
}
