/*
 * Reads M3U lists through M3UFile and the manager's wrapper, and writes a cue list back out as M3U
 * text. The first test shows which entries survive a read and how durations and titles are
 * written. The second checks the status and the null or empty result for each kind of failure.
 */
using System;
using System.Collections.Generic;
using System.IO;

using DXSound;
using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Xunit;

namespace Sollemex.Tests
{
    public class M3UTests
    {
        [Fact]
        public void ImportsAnM3UListAndExportsTheCueList()
        {
            string folder = Host.NewFolder();
            string first = Host.WriteWav(folder, "First.wav", 50);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            string second = Host.WriteWav(Path.Combine(folder, "sub"), "Second.wav", 50);
            string m3uFile = Path.Combine(folder, "list.m3u");
            // Only First.wav, resolved against the list's own folder, and the absolute path to
            // Second.wav survive. The header, #EXTINF line, blank line, missing file, URL and name
            // with a NUL character are all dropped.
            File.WriteAllLines(m3uFile, new[] { "#EXTM3U", "#EXTINF:1, First", "First.wav", "", "missing.wav", "http://example.com/live.mp3", "bad\0name.wav", second });

            M3UFile m3u = new M3UFile();
            Assert.Equal(M3UFile.ReadStatus.Ok, m3u.Read(m3uFile));
            Assert.Equal(new[] { first, second }, m3u.SoundFiles);
            Assert.Equal(new List<string> { first, second }, SoundDXManager.M3UFileGetFileNames(m3uFile));

            SoundItem item = Host.Item(first);
            // 65900 ms is written as #EXTINF:65, whole seconds with the fraction cut off. The
            // second item has no duration set, so it gets 0. Each title is the file name without
            // its extension.
            item.NaturalDuration = TimeSpan.FromMilliseconds(65900);
            SoundList list = Host.Join(item, Host.Item(second));
            string[] lines = SoundDXManager.M3UCreatePlaylist(list).ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // The trailing empty string comes from the newline after the last path.
            Assert.Equal(new[] { "#EXTM3U", "#EXTINF:65, First", first, "#EXTINF:0, Second", second, "" }, lines);
        }

        [Fact]
        public void ReadReportsWhyAListGaveNoFiles()
        {
            string folder = Host.NewFolder();
            string notes = Path.Combine(folder, "notes.txt");
            File.WriteAllText(notes, "");
            string noSound = Path.Combine(folder, "nosound.m3u");
            File.WriteAllLines(noSound, new[] { "# only a comment", "notes.txt", "gone.wav" });
            string good = Path.Combine(folder, "good.m3u");
            File.WriteAllLines(good, new[] { Host.WriteWav(folder, "Bell.wav", 50) });

            M3UFile m3u = new M3UFile();
            Assert.Equal(M3UFile.ReadStatus.Ok, m3u.Read(good));
            // The extension is checked before the file's existence, so a missing .pls file reports
            // the wrong type. The files from the earlier good read are cleared.
            Assert.Equal(M3UFile.ReadStatus.FileTypeNotM3U, m3u.Read(Path.Combine(folder, "absent.pls")));
            Assert.Null(m3u.SoundFiles);
            Assert.Equal(M3UFile.ReadStatus.FileNotFound, m3u.Read(Path.Combine(folder, "absent.m3u")));
            Assert.Equal("Specified filename not found.", m3u.errorMessages[(int)m3u.status]);
            Assert.Equal(M3UFile.ReadStatus.NoSoundFilesInList, m3u.Read(noSound));
            Assert.Null(m3u.SoundFiles);

            Assert.Null(SoundDXManager.M3UFileGetFileNames(notes));
            Assert.Null(SoundDXManager.M3UFileGetFileNames(Path.Combine(folder, "absent.M3U")));
            // A readable list with no sound files gives an empty list, not the null returned for a
            // missing or non-M3U file.
            Assert.Empty(SoundDXManager.M3UFileGetFileNames(noSound));
            Assert.Null(SoundDXManager.M3UCreatePlaylist(new SoundList()));
        }
    }
}
