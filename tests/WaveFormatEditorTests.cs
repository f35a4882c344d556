/*
 * Opens WaveFormatEditor on a WaveFormatDef and checks what its dialog shows and what it returns.
 * The first test answers the modal dialog from a callback that reads the combo boxes, changes
 * channels and sample rate, and presses OK. It then checks that the result reflects those picks
 * while the source definition stays unchanged. The second test checks the fallbacks applied to
 * values the dialog does not list and to a null definition.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Sollemex.DXSound;
using Xunit;

namespace Sollemex.Tests
{
    public class WaveFormatEditorTests
    {
        [Fact]
        public void EditsAWaveFormatInTheDialog()
        {
            WaveFormatDef original = new WaveFormatDef { Channels = 1, BitDepth = 24, SampleRate = 22050 };
            using (WaveFormatEditor editor = new WaveFormatEditor(original))
            {
                string shown = "";
                // The callback gets the open dialog, so it can read the initial selections and
                // press OK before ShowDialog returns.
                Host.AnswerNextDialog(dialog =>
                {
                    shown = Host.Find(dialog, "cmBoxChannels").Text + ", " + Host.Find(dialog, "cmBoxBitDepth").Text + ", "
                        + Host.Find(dialog, "cmBoxSampleRate").Text + ", " + ((Label)Host.Find(dialog, "label4")).Image.Width;
                    ((ComboBox)Host.Find(dialog, "cmBoxChannels")).SelectedIndex = 1;
                    ((ComboBox)Host.Find(dialog, "cmBoxSampleRate")).SelectedIndex = 4;
                    dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });

                Assert.Equal(DialogResult.OK, editor.ShowDialog());
                Assert.Equal("Mono, 24-Bit, 22050 Hz Voice, 16", shown);
                Assert.Equal("Wave Format Editor", editor.Title);
                // Choosing channel index 1 and rate index 4 yields Stereo at 48000Hz, while the
                // 24-bit depth is kept.
                Assert.Equal("48000Hz 24 bit Stereo", editor.ResultWaveFormatDef.ToString());
            }
            // The source definition is unchanged, so the editor works on its own copy.
            Assert.Equal("22050Hz 24 bit Mono", original.ToString());
        }

        [Fact]
        public void UnlistedBitDepthAndRateFallBack()
        {
            using (WaveFormatEditor editor = new WaveFormatEditor(new WaveFormatDef { BitDepth = 12, SampleRate = 12345 }))
            {
                // A bit depth of 12 and a rate of 12345 are not offered, so they fall back to 16
                // and 44100 even before the dialog is shown.
                Assert.Equal(16, editor.ResultWaveFormatDef.BitDepth);
                Assert.Equal(44100, editor.ResultWaveFormatDef.SampleRate);
            }
            using (WaveFormatEditor editor = new WaveFormatEditor(null))
            {
                Assert.Equal("48000Hz 16 bit Stereo", editor.ResultWaveFormatDef.ToString());
            }
        }
    }
}
