using System;
using System.Collections.Generic;
using System.Threading;

using DXSound;
using Sollemex.DXSound;
using Sollemex.DXSoundBase;
using Sollemex.WaveCruncher;

namespace Sollemex.Example
{
    /// <summary>
    /// Does the host program's part: finds the devices, builds a cue list and a script from an
    /// M3U file, exports it again, and relays the microphone to output group 0 for two seconds.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The device list is handed over only after DevicesAcquire has run, and output groups are
        /// listed only after that. Group 0, used below, comes out of this sequence.
        /// </summary>
        private static int Main(string[] args)
        {
            SoundDXManager.MessageUICallbackHandler = (message, severity, log) => Console.WriteLine(severity + ": " + message);
            NAudioManager.MessageUICallbackHandler = (message, severity, log) => Console.WriteLine(severity + ": " + message);

            NAudioManager.DevicesAcquire();
            SoundDXManager.DeviceAttrsListSet(NAudioManager.deviceAttrsList);
            SoundDXManager.OutputGroupsGetNewList();
            Console.WriteLine(SoundDXManager.OutputsAndDevicesView());

            M3UFile m3u = new M3UFile();
            // With no argument an empty path is read. Any status other than Ok ends the program
            // with exit code 1.
            M3UFile.ReadStatus status = m3u.Read(args.Length > 0 ? args[0] : "");
            if (status != M3UFile.ReadStatus.Ok)
            {
                // The status value indexes errorMessages, so the order of ReadStatus and the order
                // of the messages must match.
                Console.WriteLine(m3u.errorMessages[(int)status]);
                return 1;
            }

            SoundList soundList = new SoundList();
            List<SoundItem> items = new List<SoundItem>();
            foreach (string file in m3u.SoundFiles)
            {
                SoundItem item = new SoundItem();
                item.SoundFile = file;
                item.Driver = (int)SoundDriver.NAudio;
                items.Add(item);
            }
            soundList.AddSoundItems(items);
            soundList.SoundItemsReindex();
            // This must be set before the summary is printed, because each step description runs
            // AutoStep.Validate, which looks items up in ReferenceSoundList.
            SoundDXManager.ReferenceSoundList = soundList;

            AutoScript script = new AutoScript();
            script.AddPlayStepsForAllSoundItems(soundList.soundItems, new AutoStep());
            soundList.AddScripts(new List<AutoScript> { script });
            Console.WriteLine(script.GetSummary());
            Console.WriteLine(SoundDXManager.M3UCreatePlaylist(soundList));

            MicPlugin mic = new MicPlugin();
            // Indexing group 0 assumes at least one output group was found.
            mic.TargetOutputGroup = SoundDXManager.outputGroups[0];
            mic.BroadcastStart();
            // Blocks the main thread. The 2000 ms here is the length of the relay.
            Thread.Sleep(2000);
            mic.BroadcastStop();
            Console.WriteLine("Relayed the microphone to " + mic.TargetOutputGroup.Name + " for two seconds.");
            return 0;
        }
    }
}
