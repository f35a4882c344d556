/*
 * Exercises SoundList as a cue list: naming, lookup by Id2 and by index, wrapping search by name,
 * description or file name, replies for missing items, version migration, and deep cloning of
 * items, markers and category names. The lists come from Host.Item and Host.Join, and some tests
 * first write short WAV files into a new folder. The case rule of the search is the static
 * SoundDXManager.FindIsCaseSensitive, which one test sets to false.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Xunit;

namespace Sollemex.Tests
{
    public class CueListTests
    {
        [Fact]
        public void BuildsACueListAndFindsItsItems()
        {
            string folder = Host.NewFolder();
            // The third path names a file that is not written. Its name Bell clashes with the
            // first item's, and the names assert shows that the second Bell is numbered Bell 2.
            SoundList list = Host.Join(
                Host.Item(Host.WriteWav(folder, "Bell.wav", 50)),
                Host.Item(Host.WriteWav(folder, "Horn.wav", 50)),
                Host.Item(Path.Combine(folder, "other", "Bell.wav")));
            AutoScript script = new AutoScript();
            list.AddScripts(new List<AutoScript> { script });
            list.AddPlayLists(new List<PlayList> { new PlayList() });

            Assert.Equal(new[] { "Bell", "Horn", "Bell 2" }, list.GetSoundItemNames());
            SoundItem horn = list.soundItems[1];
            Assert.Same(horn, list.SoundItemFindById(horn.Id2));
            Assert.Equal(1, list.SoundItemFindIndexById(horn.Id2));
            // Searching for Bell from index 1 skips the first item and finds Bell 2 at index 2.
            Assert.Equal(2, list.FindInSoundList("Bell", 1, SoundListFindType.Name));
            // ToString shows the item's one-based position before its name.
            Assert.Equal("2. Horn", horn.ToString());
            Assert.Equal("Script", list.GetScriptName(script.Id2));
            Assert.Equal("Music", list.GetCategoryName(1));

            // Clone keeps every Id2 but makes new item objects, so a cloned item can be matched to
            // its source by Id2 and by nothing else.
            SoundList clone = (SoundList)list.Clone();
            Assert.Equal(horn.Id2, clone.soundItems[1].Id2);
            Assert.NotSame(horn, clone.soundItems[1]);
            Assert.Equal(script.Id2, clone.autoScripts[0].Id2);
        }

        [Fact]
        public void FindWrapsFromTheStartIndexAndHonoursTheCaseOption()
        {
            SoundList list = Host.Join(Host.Item(@"/cues/Bell.wav"), Host.Item(@"/cues/horn.wav"), Host.Item(@"/x/Drum.wav"));
            list.soundItems[0].Description = "Opening bell";

            // Starting at 1, the search runs past the end and wraps to index 0. While the search
            // is case-sensitive, HORN misses horn.
            Assert.Equal(0, list.FindInSoundList("Bell", 1, SoundListFindType.Name));
            Assert.Equal(-1, list.FindInSoundList("HORN", 0, SoundListFindType.Name));
            // The description search finds bell inside Opening bell, so it matches part of the
            // text; starting at 2, it wraps round to 0.
            Assert.Equal(0, list.FindInSoundList("bell", 2, SoundListFindType.Description));
            // Both paths contain cues, yet the search fails, while horn.wav matches; so in these
            // cases the folder part of the path is not searched.
            Assert.Equal(-1, list.FindInSoundList("cues", 0, SoundListFindType.Filename));
            Assert.Equal(1, list.FindInSoundList("horn.wav", 0, SoundListFindType.Filename));

            SoundDXManager.FindIsCaseSensitive = false;
            Assert.Equal(1, list.FindInSoundList("HORN", 2, SoundListFindType.Name));
            // An empty list gives -1 for any search.
            Assert.Equal(-1, new SoundList().FindInSoundList("HORN", 0, SoundListFindType.Name));
        }

        [Fact]
        public void LookUpsReportMissingItemsAndCategories()
        {
            SoundList list = Host.Join(Host.Item("/cues/Bell.wav"));

            // Category 7 gives the same text that categoryNames[0] holds in the last test.
            Assert.Equal("Sound-Cue", list.GetCategoryName(7));
            Assert.Null(list.SoundItemFindById(12345));
            Assert.Equal(-1, list.SoundItemFindIndexById(12345));
            // The static helper returns Not Found text rather than null, so its result can be
            // shown as it is.
            Assert.Equal("Not Found", SoundList.SoundItemNameFindById(list, 12345));
            Assert.Null(list.ScriptFindById(12345));
            Assert.StartsWith("Script Not Found", list.GetScriptName(12345));
            Assert.Contains("12345", list.GetScriptName(12345));
        }

        [Fact]
        public void AListFromAnotherVersionIsRepairedAndRestampedOnce()
        {
            SoundList list = new SoundList();
            Assert.Equal("5.0", list.versionRel);
            // MigrationCheck returns false for a fresh list and true once it has something to
            // repair. Here it restores both the version and the playlist list.
            Assert.False(list.MigrationCheck());

            list.versionRel = null;
            list.playLists = null;
            Assert.True(list.MigrationCheck());
            Assert.Equal("5.0", list.versionRel);
            Assert.NotNull(list.playLists);
        }

        [Fact]
        public void AClonedItemHasItsOwnMarkers()
        {
            SoundList list = Host.Join(Host.Item("/cues/Bell.wav"));
            SoundItem bell = list.soundItems[0];
            // The new fade-in marker starts at 0, which the asserts below rely on.
            bell.Markers.Add(Marker.FadeMarkerFactoryGetNew(Marker.FADE_IN));

            SoundList clone = (SoundList)list.Clone();
            // Changing the clone's marker, its MarkerStart and its category names leaves the
            // original list untouched, so Clone copies each of them.
            clone.soundItems[0].Markers[0].At = 500;
            clone.soundItems[0].MarkerStart.At = 700;
            clone.categoryNames[0] = "Changed";

            Assert.Equal(0, bell.Markers[0].At);
            Assert.Equal(0, bell.MarkerStart.At);
            Assert.Equal("Sound-Cue", list.categoryNames[0]);
            // Cloning a single item, unlike cloning the whole list, gives it a new Id2.
            Assert.NotEqual(bell.Id2, ((SoundItem)bell.Clone()).Id2);
        }
    }
}
