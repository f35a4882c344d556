using System;
using System.IO;
using System.Threading;

using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Xunit;

namespace Sollemex.Tests
{
    public class MicTests
    {
        private static string Relay(Action<MicPlugin> whileRelaying, int masterVolume = 1000)
        {
            Host.Join();
            string outFolder = Path.Combine(Host.NewFolder(), "out");
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_OUT", outFolder);
            MicPlugin mic = new MicPlugin { TargetOutputGroup = SoundDXManager.outputGroups[3], Latency = 100 };

            mic.VolumeSet(masterVolume);
            mic.BroadcastStart();
            Assert.True(mic.IsCapturing);
            whileRelaying(mic);
            // Gives the relay time to put audio into the output files before it stops.
            Thread.Sleep(400);
            mic.BroadcastStop();
            Assert.False(mic.IsCapturing);
            return outFolder;
        }

        [Fact]
        public void RelaysTheMicrophoneToEveryDeviceOfTheGroup()
        {
            string outFolder = Relay(mic => { });

            Assert.InRange(Host.Peak(Path.Combine(outFolder, "out0.wav")), 16000, 16500);
            Assert.InRange(Host.Peak(Path.Combine(outFolder, "out1.wav")), 16000, 16500);
            // Only the files of the group's two devices are written.
            Assert.False(File.Exists(Path.Combine(outFolder, "out-1.wav")));
        }

        [Fact]
        public void MuteSilencesAndVolumeScalesEveryDevice()
        {
            string muted = Relay(mic => mic.Mute(true));
            Assert.Equal(0, Host.Peak(Path.Combine(muted, "out0.wav")));
            Assert.Equal(0, Host.Peak(Path.Combine(muted, "out1.wav")));

            string halved = Relay(mic => mic.VolumeSet(500));
            // Volume 500 of 1000 halves the peak: 16383 / 2 is about 8191.
            Assert.InRange(Host.Peak(Path.Combine(halved, "out0.wav")), 8000, 8300);
            Assert.InRange(Host.Peak(Path.Combine(halved, "out1.wav")), 8000, 8300);

            string setBeforeStart = Relay(mic => { }, 500);
            Assert.InRange(Host.Peak(Path.Combine(setBeforeStart, "out0.wav")), 8000, 8300);
            Assert.InRange(Host.Peak(Path.Combine(setBeforeStart, "out1.wav")), 8000, 8300);

            string deviceVolume = Relay(mic =>
            {
                SoundDXManager.DeviceAttrGet(2).Volume = 250;
                SoundDXManager.ApplyVolumeFromDevice = true;
                mic.Mute(false);
            });
            Assert.InRange(Host.Peak(Path.Combine(deviceVolume, "out0.wav")), 16000, 16500);
            // With ApplyVolumeFromDevice on, the volume of 250 set at index 2 brings only out1.wav
            // down to a quarter, about 4096. out0.wav stays at full level.
            Assert.InRange(Host.Peak(Path.Combine(deviceVolume, "out1.wav")), 4000, 4150);
        }
    }
}
