/*
 * Sets up single SoundItems and checks the values their setters and helpers derive: Driver falling
 * back to Cruncher, Volume against VolumeMax, VolumeEffective under SoundDXManager's master
 * controls, the markers and guides against NaturalDuration, the modifier summary text and Marker
 * descriptions. Where a test changes static SoundDXManager settings or the shared DefaultSoundItem
 * inside try, finally sets them back.
 */
using System;

using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Sollemex.WaveCruncher;
using Xunit;

namespace Sollemex.Tests
{
    public class CueSetupTests
    {
        [Fact]
        public void SetsUpACue()
        {
            string folder = Host.NewFolder();
            SoundItem bell = Host.Item(Host.WriteWav(folder, "Bell.wav", 50));
            Host.Join(bell);

            // The WAV file has been written, so NAudio is kept here; the next test shows the cases
            // in which it is not.
            bell.Driver = (int)SoundDriver.NAudio;
            Assert.Equal((int)SoundDriver.NAudio, bell.Driver);

            bell.VolumeMax = 800;
            // Setting 900 against a VolumeMax of 800 reads back as 1000.
            bell.Volume = 900;
            Assert.Equal(1000, bell.Volume);
            bell.Volume = 600;
            SoundDXManager.ApplyVolumeAsMasterControl = false;
            // With master control off, VolumeEffective returns the item's own Volume.
            Assert.Equal(600, bell.VolumeEffective());

            bell.NaturalDuration = TimeSpan.FromMilliseconds(8000);
            bell.MarkerEnd.At = 12000;
            // Resetting pulls the end marker from 12000 back to the 8000 ms NaturalDuration.
            bell.ResetBufferSizesAndMarkers();
            Assert.Equal(8000, bell.MarkerEnd.At);
            SoundDXManager.MarkerRightGuidePosition = 1500;
            // The right guide is measured back from the end: 8000 - 1500 = 6500.
            bell.MarkerMoveToRightGuidePosition(bell.MarkerEnd);
            Assert.Equal(6500, bell.MarkerEnd.At);

            bell.Pan = -5000;
            bell.Looping = true;
            bell.IsMultiPlay = true;
            bell.PlayMultipler = 3;
            bell.UsePostDelay = true;
            bell.PostDelay = 65300;
            // PostDelay is in milliseconds and is shown as minutes:seconds.tenths (65300 becomes
            // 1:05.3). Pan -5000 does not appear in the summary, and the text begins with a space.
            Assert.Equal(" Output 0, Loop, Multi-Play 3, Post-Delay 1:05.3", bell.GetModifierSummary());
            Assert.Equal("1. Bell", bell.ToString());
        }

        [Fact]
        public void DriverFallsBackToCruncherUnlessTheFileSuitsNAudio()
        {
            // A MIDI file does not suit NAudio, so the setter stores Cruncher.
            SoundItem midi = Host.Item("/cues/Theme.mid");
            midi.Driver = (int)SoundDriver.NAudio;
            Assert.Equal((int)SoundDriver.Cruncher, midi.Driver);

            // An item with no file at the moment Driver is set falls back to Cruncher and stays on
            // it after the file arrives. Setting SoundFile also derives Name from the file name.
            SoundItem noFileYet = new SoundItem();
            noFileYet.Driver = (int)SoundDriver.NAudio;
            noFileYet.SoundFile = "/cues/Bell.wav";
            Assert.Equal((int)SoundDriver.Cruncher, noFileYet.Driver);
            Assert.Equal("Bell", noFileYet.Name);

            // A number that names no driver gives Cruncher.
            noFileYet.Driver = 7;
            Assert.Equal((int)SoundDriver.Cruncher, noFileYet.Driver);
        }

        [Fact]
        public void MasterControlReplacesTheItemVolumeUpToItsCap()
        {
            Host.Join();
            SoundItem item = new SoundItem();
            item.Volume = 300;
            item.VolumeMax = 700;
            SoundDXManager.VolumeMaster = 900;
            try
            {
                // Under master control, VolumeMaster 900 replaces the item's 300 but is capped at
                // its VolumeMax of 700.
                Assert.Equal(700, item.VolumeEffective());
                // Turning on ApplyVolumeFromDevice turns master control off, so the item's own 300
                // comes back; 300 is below its cap of 700, so the item is not at its maximum.
                SoundDXManager.ApplyVolumeFromDevice = true;
                Assert.False(SoundDXManager.ApplyVolumeAsMasterControl);
                Assert.Equal(300, item.VolumeEffective());
                Assert.False(item.IsVolumeAtMaximum);
            }
            finally
            {
                SoundDXManager.VolumeMaster = 1000;
                SoundDXManager.ApplyVolumeFromDevice = false;
            }
        }

        [Fact]
        public void GuidesAreMeasuredFromEachEndAndMoveTheDefaultFadeOut()
        {
            SoundItem item = new SoundItem();
            item.NaturalDuration = TimeSpan.FromMilliseconds(8000);
            // The left guide is clamped to the duration: 12000 gives 8000. The right guide is
            // counted from the end, and 8000 - 9000 is below zero, so it gives 0.
            Assert.Equal(8000, item.LeftGuidePositionCalc(12000));
            Assert.Equal(0, item.RightGuidePositionCalc(9000));
            SoundDXManager.MarkerLeftGuidePosition = 2500;
            item.MarkerMoveToLeftGuidePosition(item.MarkerStart);
            Assert.Equal(2500, item.MarkerStart.At);

            SoundItem defaults = SoundDXManager.DefaultSoundItem;
            defaults.NaturalDuration = TimeSpan.FromMilliseconds(10000);
            Marker fadeOut = Marker.FadeMarkerFactoryGetNew(Marker.FADE_OUT);
            defaults.Markers.Add(fadeOut);
            try
            {
                // Setting the right guide moves the default item's existing fade-out marker to
                // 10000 - 2000 = 8000.
                SoundDXManager.MarkerRightGuidePosition = 2000;
                Assert.Equal(8000, fadeOut.At);

                // The factory clones the default item's fade-out marker, a new object at the same
                // 8000. For FADE_IN it still returns a marker of that type.
                Marker newFade = Marker.FirstFadeMarkerCloneOrNewFactoryGet(Marker.FADE_OUT);
                Assert.NotSame(fadeOut, newFade);
                Assert.Equal(8000, newFade.At);
                Assert.Equal(Marker.FADE_IN, Marker.FirstFadeMarkerCloneOrNewFactoryGet(Marker.FADE_IN).MarkerType);
            }
            finally
            {
                defaults.Markers.Remove(fadeOut);
                SoundDXManager.MarkerRightGuidePosition = 10000;
                SoundDXManager.MarkerLeftGuidePosition = 0;
            }
        }

        [Fact]
        public void MarkersDescribeThemselvesAndTrimToTheDuration()
        {
            Marker fade = Marker.FadeMarkerFactoryGetNew(Marker.FADE_IN);
            fade.At = 1200;
            fade.Volume = 755;
            // Volume 755 is shown as 75%. The fade marker comes with speed 10 and enabled, while a
            // START_AT marker comes disabled.
            Assert.Equal("Fade In At Pos=1200 Vol=75% Spd=10 +Enabled", fade.ToString());
            Assert.Equal("Start At Pos=0 -Disabled", Marker.FadeMarkerFactoryGetNew(Marker.START_AT).ToString());

            SoundItem item = new SoundItem();
            item.Markers.Add(fade);
            item.NaturalDuration = TimeSpan.FromMilliseconds(1000);
            // Resetting trims the fade marker at 1200 to the 1000 ms duration.
            item.ResetBufferSizesAndMarkers();
            Assert.Equal(1000, fade.At);
        }
    }
}
