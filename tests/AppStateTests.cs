/*
 * Checks AppState's values after construction, then gives it settings stamped with release 4.2
 * that hold zero, negative and null values, and checks that MigrationCheck restamps them 5.0 and
 * replaces each of those values with a usable one.
 */
using System.Collections.Generic;

using Sollemex.DXSound;
using Sollemex.MatrixiMic.MMSerialLib;
using Xunit;

namespace Sollemex.Tests
{
    public class AppStateTests
    {
        [Fact]
        public void NewSettingsHaveTheirDefaultsAndMigrateFromAnOlderRelease()
        {
            AppState state = new AppState();
            Assert.Equal(6, state.playlistShowNumItems);
            Assert.Equal(60, state.latency);
            Assert.NotNull(state.toolStripAttrsMain);
            Assert.NotNull(state.deviceOrder);

            // The asserts below show that a zero latency becomes 100, not the constructor's 60,
            // and that a negative item count goes back to 6.
            state.versionRel = "4.2";
            state.playMultipler = 0;
            state.latency = 0;
            state.playlistShowNumItems = -3;
            state.mruFilesList = null;
            state.waveFormatDef = null;
            state.MigrationCheck();

            Assert.Equal("5.0", state.versionRel);
            Assert.Equal(1, state.playMultipler);
            Assert.Equal(100, state.latency);
            Assert.Equal(6, state.playlistShowNumItems);
            Assert.NotNull(state.mruFilesList);
            Assert.Equal(48000, state.waveFormatDef.SampleRate);
        }
    }
}
