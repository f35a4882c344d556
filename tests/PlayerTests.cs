/*
 * Drives PlayerPlugin through lists whose items it cannot play, checking the state it reports
 * after each call. The first test covers playing with no list, then items with no file behind
 * them, a run-script item and an index past the end. The second covers how single item mode holds
 * and then resets the current index. Each test ends with ForceStop in a finally block, so the
 * player is stopped even when an assertion fails.
 */
using System;
using System.IO;

using Sollemex.DXSound;
using Xunit;

namespace Sollemex.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void PlaysNothingFromItemsItCannotPlay()
        {
            // The first item points into a fresh folder that the test never writes a file to.
            string folder = Host.NewFolder();
            SoundItem runScript = new SoundItem { ItemType = SoundItem.TYPE_RUNSCRIPT };
            SoundList list = Host.Join(Host.Item(Path.Combine(folder, "gone.wav")), runScript, Host.Item("Bell.wav"));
            PlayerPlugin player = new PlayerPlugin();
            try
            {
                // With no list set yet, Play leaves the state at STATE_UNKNOWN, and setting a list
                // is what moves it to STATE_READY.
                player.Play(0);
                Assert.Equal(PlayerPlugin.STATE_UNKNOWN, player.PlayerState);

                player.CurrSoundList = list;
                Assert.False(player.IsSoundListEmpty);
                Assert.Equal(PlayerPlugin.STATE_READY, player.PlayerState);

                // Index 5 lies past the three items, yet it ends in STATE_COMPLETED like the items
                // that fail, with the player left idle.
                foreach (int index in new[] { 0, 1, 2, 5 })
                {
                    player.Play(index);
                    Assert.Equal(PlayerPlugin.STATE_COMPLETED, player.PlayerState);
                    Assert.False(player.IsPlayerInUse);
                }
                // Pausing a completed player keeps it completed, with position mark 0 shown as
                // ":00".
                player.Pause();
                Assert.Equal(PlayerPlugin.STATE_COMPLETED, player.PlayerState);
                Assert.Equal(0, player.BufferPositionMark());
                Assert.Equal(":00", player.BufferPositionText);
            }
            finally
            {
                player.ForceStop();
            }
        }

        [Fact]
        public void SingleItemModeStaysOnItsItemUntilLeft()
        {
            SoundList list = Host.Join(Host.Item("/gone/a.wav"), Host.Item("/gone/b.wav"), Host.Item("/gone/c.wav"));
            PlayerPlugin player = new PlayerPlugin();
            player.CurrSoundList = list;
            try
            {
                player.Play(2);
                Assert.Equal(2, player.CurrentPlayingIndex);

                player.IsSingleItemPlayMode = true;
                player.Play(1);
                Assert.Equal(1, player.CurrentPlayingIndex);

                // Leaving single item mode sends the index back to 0 and the state back to
                // STATE_READY.
                player.IsSingleItemPlayMode = false;
                Assert.Equal(0, player.CurrentPlayingIndex);
                Assert.Equal(PlayerPlugin.STATE_READY, player.PlayerState);
            }
            finally
            {
                player.ForceStop();
            }
        }
    }
}
