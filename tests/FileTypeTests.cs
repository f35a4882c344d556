/*
 * Checks which files count as sound, wave or NAudio files, and drives the modal open dialog.
 * Host.AnswerNextDialog is armed before the blocking call, so that its timer tick finds the dialog
 * and clicks a button as a user would. Also checks that the add-extension prompt adds a type only
 * on Yes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Xunit;

namespace Sollemex.Tests
{
    public class FileTypeTests
    {
        [Fact]
        public void ChecksAudioTypesAndChoosesAFileInTheOpenDialog()
        {
            Host.Join();
            // Only the extension decides, in any case: a full path ending in .MP3 is accepted.
            Assert.True(SoundDXManager.IsAllowedSoundFormat(@"C:\cues\Bell.MP3"));
            Assert.True(SoundDXManager.IsAllowedWaveFormat("bell.wave"));
            Assert.True(NAudioManager.IsAllowedNAudioFormat("bell.aif"));

            string folder = Host.NewFolder();
            string chosen = Host.WriteWav(folder, "Chosen.wav", 50);
            // The answer must be armed before GetFileOpenNameForWAV, because that call shows the
            // dialog modally and returns only once the timer's handler has closed it.
            Host.AnswerNextDialog(dialog =>
            {
                // The name passed to GetFileOpenNameForWAV shows in the dialog's file name box,
                // which is how this line finds the box.
                Control fileName = dialog.Controls.OfType<ComboBox>().First(c => c.Text == "Old.wav");
                fileName.Text = chosen;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });

            Assert.Equal(chosen, SoundDXManager.GetFileOpenNameForWAV("Old.wav"));
            // Choosing a file also records the folder it came from.
            Assert.Equal(folder, SoundDXManager.LastSoundFileOpenFolder);
        }

        [Fact]
        public void TypesOutsideEachListAreRefused()
        {
            Assert.False(SoundDXManager.IsAllowedSoundFormat("notes.txt"));
            Assert.False(SoundDXManager.IsAllowedSoundFormat(null));
            Assert.False(SoundDXManager.IsAllowedWaveFormat("bell.mp3"));
            Assert.False(NAudioManager.IsAllowedNAudioFormat("bell.mid"));
            Assert.False(NAudioManager.IsAllowedNAudioFormat(null));
        }

        [Fact]
        public void AnExtensionIsAddedOnlyWhenTheUserSaysYes()
        {
            // Using two different extensions keeps the No answer from being hidden by the Yes
            // answer below.
            Host.AnswerNextDialog(box => box.Controls.OfType<Button>().First(b => b.Text == "No").PerformClick());
            SoundDXManager.PromptAddExtToAllowedTypes("qqa");
            Assert.False(SoundDXManager.IsAllowedSoundFormat("take.qqa"));

            Host.AnswerNextDialog(box => box.Controls.OfType<Button>().First(b => b.Text == "Yes").PerformClick());
            SoundDXManager.PromptAddExtToAllowedTypes("qqb");
            Assert.True(SoundDXManager.IsAllowedSoundFormat("take.QQB"));
        }

        [Fact]
        public void CancellingTheOpenDialogKeepsTheGivenName()
        {
            Host.AnswerNextDialog(dialog => dialog.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick());
            Assert.Equal("Old.wav", SoundDXManager.GetFileOpenNameForWAV("Old.wav"));
        }
    }
}
