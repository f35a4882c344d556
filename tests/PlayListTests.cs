/*
 * Checks PlayList, a named set of cue buttons: its defaults, the text summary naming each button's
 * target sound item, cloning, default image paths and the numbered file name. Host.Join supplies
 * the reference sound list in which the summary looks up targets.
 */
using System;
using System.Drawing;

using Sollemex.DXSound;
using Sollemex.UtilsBase;
using Xunit;

namespace Sollemex.Tests
{
    public class PlayListTests
    {
        [Fact]
        public void LaysOutAPlaylistOfCueButtons()
        {
            SoundList list = Host.Join(Host.Item("/cues/Bell.wav"), Host.Item("/cues/Horn.wav"));
            PlayList playList = new PlayList { Name = "Act One" };
            Assert.Equal(PlayerButtonSizeMode.AutoSize_to_Text, playList.ButtonSizeMode);
            Assert.Equal(PlayerColumnWidthMode.Size_to_Number_of_Columns, playList.ColumnWidthMode);
            Assert.Equal("Steel Blue on White", playList.buttonAttrs.Colors.Name);

            // The button targets the second item's Id2. The summary names it by its 1-based
            // position and its file name without extension: 2. Horn.
            playList.playerCtrls.Add(new PlayerCtrl { Name = "Intro", Id = list.soundItems[1].Id2 });
            // "Playlist: Act One" is 17 characters, and the line break adds two more, hence 19.
            Assert.Equal("Playlist: Act One" + SSUtils.crlf, playList.GetSummary().ToString().Substring(0, 19));
            Assert.Contains("1. Intro, Target Sound Item: 2. Horn", playList.GetSummary().ToString());

            // A clone gets a new Id2 but keeps its own copies of the buttons.
            PlayList copy = (PlayList)playList.Clone();
            Assert.NotEqual(playList.Id2, copy.Id2);
            Assert.Equal("Intro", copy.playerCtrls[0].Name);
            Assert.Contains("ColumnsOfButtons: 3", PlayList.GetDescription(playList, 1));
        }

        [Fact]
        public void TheSummaryShowsBadTargetsAndEmptyPlaylists()
        {
            Host.Join(Host.Item("/cues/Bell.wav"));
            PlayList playList = new PlayList();
            Assert.Contains("No Cue Buttons.", playList.GetSummary().ToString());

            playList.playerCtrls.Add(new PlayerCtrl { Name = "Lost", Id = 777 });
            // An id that matches no item in the reference list is shown with the bad-reference
            // text from SSUtils.
            Assert.Contains("1. Lost, Target Sound Item: " + SSUtils.TargetIdBadRefErrorString(777), playList.GetSummary().ToString());
        }

        [Fact]
        public void AClonedPlaylistIsRestyledAlone()
        {
            PlayList playList = new PlayList();
            playList.playerCtrls.Add(new PlayerCtrl { Name = "Intro" });
            PlayList copy = (PlayList)playList.Clone();

            // Each change to the copy is checked against the original below. This shows that
            // colors, the selected-color default, title text, the button list and each button are
            // copied, not shared.
            copy.buttonAttrs.Colors.Color1 = Color.Red;
            copy.ButtonSelectedColorDefault.Name = "Changed";
            copy.titleTextAttrs.Text = "Changed";
            copy.playerCtrls[0].Name = "Changed";
            copy.playerCtrls.Add(new PlayerCtrl());

            // 70, 130, 180 is the steel blue named in the default color scheme.
            Assert.Equal(Color.FromArgb(70, 130, 180), playList.buttonAttrs.Colors.Color1);
            Assert.Equal("", playList.ButtonSelectedColorDefault.Name);
            Assert.Equal("Playlist name", playList.titleTextAttrs.Text);
            Assert.Equal("Intro", playList.playerCtrls[0].Name);
            Assert.Single(playList.playerCtrls);
            // Each button keeps its Id2 when cloned; only the playlist's own Id2 changes.
            Assert.Equal(copy.playerCtrls[0].Id2, playList.playerCtrls[0].Id2);
        }

        [Fact]
        public void ImagePathsFallBackToTheImageFolderAndFilesAreNamedByList()
        {
            Assert.EndsWith("\\Image\\DefaultMarqueeImage.png", PlayList.DefaultMarqueeImage);
            PlayList.DefaultButtonBackImage = "/art/button.png";
            try
            {
                Assert.Equal("/art/button.png", PlayList.DefaultButtonBackImage);
            }
            finally
            {
                // The empty string restores the fallback to the Image folder. The finally block
                // keeps the override from reaching other tests through the static.
                PlayList.DefaultButtonBackImage = "";
            }
            Assert.EndsWith("\\Image\\DefaultButtonBackImage.png", PlayList.DefaultButtonBackImage);
            // The playlist number is appended to Playlists, so 7 gives Playlists7.smp in the
            // Playlist folder.
            Assert.Equal(SSUtils.appUserAppDataPath + "\\Playlist\\Playlists7.smp", PlayList.PlaylistFilenameGet(7));

            // An Id2 of 0 is not kept; a non-zero id takes its place.
            PlayList unnumbered = new PlayList { Id2 = 0 };
            Assert.NotEqual(0, unnumbered.Id2);
        }
    }
}
