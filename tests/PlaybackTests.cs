using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Sollemex.Utils;
using Xunit;

namespace Sollemex.Tests
{
    public class PlaybackTests
    {
        /// <summary>
        /// The device number goes in as the item's output group index. The buffer needs a parent
        /// thread so that volume set on the thread reaches it.
        /// </summary>
        private static SecondaryBufferNA NewBuffer(SoundItem item, int outputDevice)
        {
            item.OutputGroupIndex = outputDevice;
            SecondaryBufferNA buffer = new SecondaryBufferNA(SoundDXManager.NAMediaAttrsFromSoundItemGet(item));
            buffer.ParentSoundBufferThread = new SoundBufferThread(new SoundBufferThreadCB { SoundItem = item });
            return buffer;
        }

        /// <summary>
        /// Must run after Host.Join, which clears this variable.
        /// </summary>
        private static string RecordTo(string folder)
        {
            string outFolder = Path.Combine(folder, "out");
            Environment.SetEnvironmentVariable("STANDIN_AUDIO_OUT", outFolder);
            return outFolder;
        }

        /// <summary>
        /// Joins the host with one tone of the given length, records what the stand-in outputs
        /// play, and opens a buffer for the tone on the device.
        /// </summary>
        private static SecondaryBufferNA OpenTone(int millisecs, int outputDevice, out string outFolder)
        {
            string folder = Host.NewFolder();
            SoundItem tone = Host.Item(Host.WriteWav(folder, "Tone.wav", millisecs));
            Host.Join(tone);
            outFolder = RecordTo(folder);
            SecondaryBufferNA buffer = NewBuffer(tone, outputDevice);
            Assert.True(buffer.CreateAndInitializeSoundBuffer());
            return buffer;
        }

        /// <summary>
        /// Polls every 20 ms until the buffer reports completion or the timeout passes; on a
        /// timeout, IsCompleted gives false.
        /// </summary>
        private static bool PlaysToCompletion(SecondaryBufferNA buffer, int timeoutMillisecs)
        {
            buffer.Play();
            Stopwatch clock = Stopwatch.StartNew();
            while (!buffer.CheckCompletion() && clock.ElapsedMilliseconds < timeoutMillisecs)
                Thread.Sleep(20);
            return buffer.IsCompleted;
        }

        [Fact]
        public void PlaysAWaveFileOnAStandInOutput()
        {
            string outFolder;
            SecondaryBufferNA buffer = OpenTone(1000, 2, out outFolder);
            // BufferSize and Position are in milliseconds: a 1000 ms tone gives 1000, and 200 ms
            // into play the position lies between 50 and 950.
            Assert.Equal(1000, buffer.BufferSize);
            buffer.Play();
            Thread.Sleep(200);
            Assert.True(buffer.IsPlaying);
            Assert.InRange(buffer.Position, 50, 950);

            buffer.Pause();
            Assert.True(buffer.IsPaused);
            int pausedAt = buffer.Position;
            Thread.Sleep(150);
            // A paused buffer holds its position.
            Assert.Equal(pausedAt, buffer.Position);
            buffer.Resume();
            Thread.Sleep(150);
            Assert.True(buffer.Position > pausedAt);

            buffer.Position = 100;
            // Playback keeps running after the seek, so the position read back may be ahead of
            // 100.
            Assert.InRange(buffer.Position, 100, 400);
            buffer.Volume = 600;
            Assert.Equal(600, buffer.Volume);
            // CheckCompletion is false while playing and true once stopped.
            Assert.False(buffer.CheckCompletion());
            buffer.Stop();
            Assert.True(buffer.CheckCompletion());

            Assert.InRange(Host.Peak(Path.Combine(outFolder, "out1.wav")), 15000, 16500);
        }

        [Fact]
        public void VolumeAndPanReachTheOutputAndPlayRunsToCompletion()
        {
            string outFolder;
            SecondaryBufferNA buffer = OpenTone(300, 1, out outFolder);
            // Thread volume 500 of 1000 halves the tone to about 8191. Pan -10000 puts all of it
            // on channel 0, leaving channel 1 silent.
            buffer.ParentSoundBufferThread.Volume = 500;
            buffer.Pan = -10000;

            Stopwatch clock = Stopwatch.StartNew();
            Assert.True(PlaysToCompletion(buffer, 3000));
            // The 300 ms tone takes at least 200 ms to finish.
            Assert.InRange(clock.ElapsedMilliseconds, 200, 3000);
            Assert.Equal(500, buffer.Volume);

            string played = Path.Combine(outFolder, "out0.wav");
            Assert.InRange(Host.Peak(played, 0), 7500, 8500);
            Assert.Equal(0, Host.Peak(played, 1));
        }

        [Fact]
        public void AiffAndMp3FilesPlayToo()
        {
            string folder = Host.NewFolder();
            SoundItem aiff = Host.Item(Host.WriteAiff(folder, "Tone.aiff", 300));
            SoundItem mp3 = Host.Item(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tone.mp3"));
            Host.Join(aiff, mp3);
            string outFolder = RecordTo(folder);

            SecondaryBufferNA aiffBuffer = NewBuffer(aiff, 1);
            Assert.True(aiffBuffer.CreateAndInitializeSoundBuffer());
            Assert.True(PlaysToCompletion(aiffBuffer, 3000));
            Assert.InRange(Host.Peak(Path.Combine(outFolder, "out0.wav")), 15000, 16500);

            SecondaryBufferNA mp3Buffer = NewBuffer(mp3, 2);
            Assert.True(mp3Buffer.CreateAndInitializeSoundBuffer());
            // The reported duration may run past the 500 ms of tone, so the range allows up to 650
            // ms.
            Assert.InRange(mp3Buffer.NaturalDuration.TotalMilliseconds, 500, 650);
            Assert.True(PlaysToCompletion(mp3Buffer, 3000));
            // tone.mp3 holds 500 ms of the tone at 22,050 Hz (MPEG-2); one of its frames lasts 26 ms.
            Assert.InRange(Host.Peak(Path.Combine(outFolder, "out1.wav")), 15500, 17000);
            // Counting only samples above a tenth of full scale, the audible span must match the
            // tone's 500 ms within 50 ms.
            Assert.InRange(Host.AudibleMillisecs(Path.Combine(outFolder, "out1.wav")), 450, 550);
        }

        [Fact]
        public void MuteSilencesTheBufferAndKeepsTheVolumeForLater()
        {
            string outFolder;
            SecondaryBufferNA buffer = OpenTone(200, 1, out outFolder);
            SoundDXManager.IsMuted = true;
            buffer.Play();
            // A volume set while muted is kept in MuteRestoreVolume instead of being applied;
            // MuteChanged, called after unmuting, applies it.
            buffer.Volume = 700;
            Assert.Equal(700, buffer.MuteRestoreVolume);
            Assert.NotEqual(700, buffer.Volume);
            SoundDXManager.IsMuted = false;
            buffer.MuteChanged();
            Assert.Equal(700, buffer.Volume);
            buffer.Stop();

            string folder = Host.NewFolder();
            SoundItem bell = Host.Item(Host.WriteWav(folder, "Bell.wav", 200));
            // Join resets IsMuted to false, so it is set again after this call.
            Host.Join(bell);
            outFolder = RecordTo(folder);
            SoundDXManager.IsMuted = true;
            buffer = NewBuffer(bell, 1);
            Assert.True(buffer.CreateAndInitializeSoundBuffer());
            // Mute set before the buffer is created gives a silent recording, even though playback
            // runs to completion.
            Assert.True(PlaysToCompletion(buffer, 3000));
            Assert.Equal(0, Host.Peak(Path.Combine(outFolder, "out0.wav")));
        }

        [Fact]
        public void BadDevicesAndFilesAreReported()
        {
            string folder = Host.NewFolder();
            SoundItem bell = Host.Item(Host.WriteWav(folder, "Bell.wav", 100));
            string wma = Path.Combine(folder, "Old.wma");
            File.WriteAllText(wma, "not audio");
            string ogg = Path.Combine(folder, "Tune.ogg");
            File.WriteAllText(ogg, "not audio");
            Host.Join(bell);

            // Device 9 does not exist. With DeviceTryDefaultAsAlternate on, as Host.Join leaves
            // it, creation reports the error and still succeeds; with it off, creation fails.
            Assert.True(NewBuffer(bell, 9).CreateAndInitializeSoundBuffer());
            Assert.True(Host.MessagesContain("NAudio Error: Requested device is invalid. Device=9"));
            SoundDXManager.DeviceTryDefaultAsAlternate = false;
            Assert.False(NewBuffer(bell, 9).CreateAndInitializeSoundBuffer());

            // Text in a .wma file passes the type check but fails when opened. An .ogg file is
            // refused by its extension, and an item with no file fails too.
            Assert.False(NewBuffer(Host.Item(wma), 1).CreateAndInitializeSoundBuffer());
            Assert.True(Host.MessagesContain("NAudio: Initialize audio failed."));
            Assert.False(NewBuffer(Host.Item(ogg), 1).CreateAndInitializeSoundBuffer());
            Assert.True(Host.MessagesContain("File type (extension) not supported by this driver. Filename= " + ogg));
            Assert.False(NewBuffer(new SoundItem(), 1).CreateAndInitializeSoundBuffer());
        }

        [Fact]
        public void StartsACueOnItsOwnThreadAndKillsIt()
        {
            string folder = Host.NewFolder();
            SoundItem bell = Host.Item(Host.WriteWav(folder, "Bell.wav", 100));
            Host.Join(bell);

            // SoundBufferThreadCreate starts the cue's thread and returns its control block
            // already in the started state.
            SoundBufferThreadCB control = SoundDXManager.SoundBufferThreadCreate(bell);
            Assert.True(control.IsStarted);
            Assert.Equal(SoundBufferThreadCB.STATE_STARTED, control.StateGet());
            Assert.Same(bell, control.SoundItem);

            // KillIt ends the thread. Once joined, the block reads completed and the item's Id2 is
            // in mediaEndedIds.
            control.KillIt = true;
            Assert.True(control.ThreadObject.Join(3000));
            Assert.Equal(SoundBufferThreadCB.STATE_COMPLETED, control.StateGet());
            Assert.Contains(bell.Id2, SoundDXManager.mediaEndedIds);
        }

        [Fact]
        public void TheControlBlockReportsOneStateInOrder()
        {
            // States have a precedence: paused outranks in-delay, which outranks playing.
            SoundBufferThreadCB control = NewControl();
            control.IsPlaying = true;
            Assert.Equal(SoundBufferThreadCB.STATE_PLAYING, control.StateGet());
            control.IsInDelay = true;
            Assert.Equal(SoundBufferThreadCB.STATE_INDELAY, control.StateGet());
            control.IsPaused = true;
            Assert.Equal(SoundBufferThreadCB.STATE_PAUSED, control.StateGet());

            // ForceStop is passed on to the thread object. Afterwards the state reads playing, so
            // the earlier pause and delay no longer count.
            control.ForceStop = true;
            Assert.True(control.SndBuffThread.ForceStop);
            Assert.Equal(SoundBufferThreadCB.STATE_PLAYING, control.StateGet());
            // Marking the block completed clears IsPlaying.
            control.IsCompleted = true;
            Assert.False(control.IsPlaying);
            Assert.Equal(SoundBufferThreadCB.STATE_COMPLETED, control.StateGet());
        }

        [Fact]
        public void StopAndPauseWaitForAnAutoFadeWhenAsked()
        {
            // Without auto-fade, a pause takes effect at once. A stop request completes
            // immediately and clears the pause.
            SoundBufferThreadCB control = NewControl();
            control.IsPaused = true;
            Assert.False(control.PausePending);
            control.StopRequested = true;
            Assert.True(control.IsCompleted);
            Assert.False(control.IsPaused);

            control = NewControl();
            // These are set after NewControl, because its Host.Join turns both off.
            SoundDXManager.AutoFadeOutOnStop = true;
            SoundDXManager.AutoFadeOutOnPause = true;
            control.IsPaused = true;
            // With auto-fade on, a pause waits on a fade down, and unpausing switches the fade to
            // up.
            Assert.True(control.PausePending);
            Assert.Equal(SoundDXManager.AUTOFADE_DOWN, control.AutoFadeMode);
            control.IsPaused = false;
            Assert.Equal(SoundDXManager.AUTOFADE_UP, control.AutoFadeMode);
            control.IsPaused = true;
            // A stop request while paused is held pending: the fade goes down and begins, and the
            // block is not yet completed.
            control.StopRequested = true;
            Assert.False(control.IsCompleted);
            Assert.True(control.StopPending);
            Assert.Equal(SoundDXManager.AUTOFADE_DOWN, control.AutoFadeMode);
            Assert.True(control.AutoFadeBegin);
        }

        [Fact]
        public void VolumeStaysWithinTheItemCap()
        {
            SoundBufferThreadCB control = NewControl();
            control.SoundItem.VolumeMax = 800;
            // A value above VolumeMax is ignored, not clamped: 900 against the cap of 800 leaves
            // 700.
            control.Volume = 700;
            control.Volume = 900;
            Assert.Equal(700, control.Volume);
            Assert.False(control.IsVolumeAtMaximum);

            SoundDXManager.VolumeBumpInPercent = 150;
            try
            {
                // A 150 percent bump up from 700 ends at the cap of 800, and a bump down from 100
                // ends at 0. Bumps are held between 0 and VolumeMax.
                control.VolumeBump(Direction.Up);
                Assert.Equal(800, control.Volume);
                Assert.True(control.IsVolumeAtMaximum);
                control.Volume = 100;
                control.VolumeBump(Direction.Down);
                Assert.Equal(0, control.Volume);
            }
            finally
            {
                // Host.Join does not reset this static, so the finally block puts back 10 for
                // later tests.
                SoundDXManager.VolumeBumpInPercent = 10;
            }
        }

        /// <summary>
        /// Host.Join first restores the shared settings. The control block and its thread object
        /// then refer to each other.
        /// </summary>
        private static SoundBufferThreadCB NewControl()
        {
            Host.Join();
            SoundBufferThreadCB control = new SoundBufferThreadCB { SoundItem = new SoundItem() };
            control.SndBuffThread = new SoundBufferThread(control);
            return control;
        }
    }
}
