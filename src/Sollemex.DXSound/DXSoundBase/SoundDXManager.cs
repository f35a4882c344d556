/*
 * Holds process-wide sound settings and device state as static members, plus helpers the player
 * calls. The device list drives most of it: DeviceAttrsListSet installs it and shares it with
 * SoundBufferThread, the list can be reordered, and user names and volumes are saved and restored
 * by DriverGuid. OutputGroupsGetNewList turns the list into the static outputGroups that the
 * validation, description and default-group members index. Because outputGroups starts null,
 * OutputGroupsGetNewList must run before any of those members. Other helpers check file
 * extensions, read and write M3U playlists, probe a file's duration with the WPF MediaPlayer, and
 * start a sound buffer thread, blocking until the thread reports a state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Forms;

using Sollemex.DXSoundBase;
using Sollemex.DXSound;
using Sollemex.UILib;
using Sollemex.Utils;
using Sollemex.UtilsBase;

namespace Sollemex.DXSoundBase
{
    public class SoundDXManager
    {
        public static string[] locatorNames = new string[] { "Act", "Scene", "Page" };
        /// <summary>
        /// The -1 sentinel that is compared against the SSUtils index lookups, returned by
        /// OutputGroupVerifyValidIndex and screened by DeviceAttrGet.
        /// </summary>
        public const int NOT_FOUND = -1;
        public const int AUTOFADE_NONE = 0;
        public const int AUTOFADE_UP = 1;
        public const int AUTOFADE_DOWN = 2;

        //*** SoundItem States. Note: use IsStatusAnActiveState() & IsStatusAPlayState()
        //*** to evaluate States, which are: Playing, Paused, InDelay
        public const int STATE_NOT_FOUND = -66;
        /// <summary>
        /// States are plain ints compared by equality. STATE_NOT_FOUND (-66) lies outside the 0–8
        /// range used here, so it cannot be mistaken for a real state.
        /// </summary>
        public const int STATE_COMPLETED = 0;
        public const int STATE_PAUSED = 1;
        public const int STATE_PLAYING = 2;
        public const int STATE_STARTED = 3;
        public const int STATE_PRELOADED = 4;
        public const int STATE_UNKNOWN = 5;
        public const int STATE_INDELAY = 6;
        public const int STATE_INIT = 7;
        public const int STATE_READY = 8;

        /// <summary>
        /// categoryNames and categoryNamesInits are separate arrays with the same starting entries,
        /// so editing categoryNames leaves categoryNamesInits unchanged.
        /// </summary>
        public static string[] categoryNames = new string[]
                                               { "Sound-Cue", "Music", "Announcement" };

        public static string[] categoryNamesInits = new string[]
                                                  { "Sound-Cue", "Music", "Announcement" };

        /// <summary>
        /// Extensions the user accepted through PromptAddExtToAllowedTypes, stored upper-cased.
        /// IsAllowedSoundFormat consults this list only after the built-in audio list misses.
        /// </summary>
        public static List<string> userAudioExts = new List<string>();

        /// <summary>
        /// Each handler below is a static slot that starts null and is replaced, not combined, by
        /// its setter, so callers must check for null before invoking it.
        /// </summary>
        public delegate void theStopAllSoundsCallbackHandler();
        private static theStopAllSoundsCallbackHandler stopAllSoundsCallbackHandler = null;
        public static theStopAllSoundsCallbackHandler StopAllSoundsCallbackHandler
        {
            get { return SoundDXManager.stopAllSoundsCallbackHandler; }
            set { SoundDXManager.stopAllSoundsCallbackHandler = value; }
        }

        public delegate void theSoundFileChangedCallbackHandler();
        private static theSoundFileChangedCallbackHandler soundFileChangedCallbackHandler = null;
        public static theSoundFileChangedCallbackHandler SoundFileChangedCallbackHandler
        {
            get { return SoundDXManager.soundFileChangedCallbackHandler; }
            set { SoundDXManager.soundFileChangedCallbackHandler = value; }
        }

        public delegate void theMessageCallbackHandler(string message, Severity severity, bool logMsg);
        private static theMessageCallbackHandler messageUICallbackHandler = null;
        public static theMessageCallbackHandler MessageUICallbackHandler
        {
            get { return SoundDXManager.messageUICallbackHandler; }
            set { SoundDXManager.messageUICallbackHandler = value; }
        }

        public delegate void thePauseCallbackHandler();
        private static thePauseCallbackHandler pauseCallbackHandler = null;
        public static thePauseCallbackHandler PauseCallbackHandler
        {
            get { return SoundDXManager.pauseCallbackHandler; }
            set { SoundDXManager.pauseCallbackHandler = value; }
        }

        public delegate void theResumeCallbackHandler();
        private static theResumeCallbackHandler resumeCallbackHandler = null;
        public static theResumeCallbackHandler ResumeCallbackHandler
        {
            get { return SoundDXManager.resumeCallbackHandler; }
            set { SoundDXManager.resumeCallbackHandler = value; }
        }

        public delegate void thePlayCallbackHandler();
        private static thePlayCallbackHandler playCallbackHandler = null;
        public static thePlayCallbackHandler PlayCallbackHandler
        {
            get { return SoundDXManager.playCallbackHandler; }
            set { SoundDXManager.playCallbackHandler = value; }
        }

        public delegate void theVolumeCallbackHandler(int newVolume);
        private static theVolumeCallbackHandler volumeCallbackHandler = null;
        public static theVolumeCallbackHandler VolumeCallbackHandler
        {
            get { return SoundDXManager.volumeCallbackHandler; }
            set { SoundDXManager.volumeCallbackHandler = value; }
        }

        public delegate void thePanCallbackHandler(int newPan);
        private static thePanCallbackHandler panCallbackHandler = null;
        public static thePanCallbackHandler PanCallbackHandler
        {
            get { return SoundDXManager.panCallbackHandler; }
            set { SoundDXManager.panCallbackHandler = value; }
        }

        public delegate void theScriptContinueCallbackHandler(int scriptId);
        private static theScriptContinueCallbackHandler scriptContinueCallbackHandler = null;
        public static theScriptContinueCallbackHandler ScriptContinueCallbackHandler
        {
            get { return SoundDXManager.scriptContinueCallbackHandler; }
            set { SoundDXManager.scriptContinueCallbackHandler = value; }
        }

        public delegate void theStopCallbackHandler();
        private static theStopCallbackHandler stopCallbackHandler = null;
        public static theStopCallbackHandler StopCallbackHandler
        {
            get { return SoundDXManager.stopCallbackHandler; }
            set { SoundDXManager.stopCallbackHandler = value; }
        }

        /// <summary>
        /// The live device list. Replace it only through DeviceAttrsListSet; assigning the field
        /// directly would leave SoundBufferThread pointing at the old list.
        /// </summary>
        internal static List<DeviceAttrs> deviceAttrsList = new List<DeviceAttrs>();

        /// <summary>
        /// Null until OutputGroupsGetNewList runs. OutputGroupVerifyValidIndex,
        /// OutputGroupDefaultValidate and OutputGroupGetDescription all read Count or index it, so
        /// they throw NullReferenceException before then.
        /// </summary>
        public static List<OutputGroup> outputGroups;

        private static TimeSpanMod timeSpanSound;

        /// <summary>
        /// Every new instance reconfigures the shared static timeSpanSound, so constructing a
        /// second manager resets its display flags for all users.
        /// </summary>
        public SoundDXManager()
        {
            timeSpanSound = new TimeSpanMod(0);
            timeSpanSound.ShowSecondsAlways = true;
            timeSpanSound.ShowMinutesAlways = true;
            timeSpanSound.ShowMilliseconds = true;

            // Replaces the object made by the field initializer so that the group gets its name;
            // the initializer's object is discarded.
            outputGroupDefaultDeviceOnly = new OutputGroup();
            outputGroupDefaultDeviceOnly.Name = "Output Group Default Device Only";
        }

        private OutputGroup outputGroupDefaultDeviceOnly = new OutputGroup();
        public OutputGroup OutputGroupDefaultDeviceOnly
        {
            get { return outputGroupDefaultDeviceOnly; }
        }

        /// <summary>
        /// Shared timer. InitSoundFileNaturalDuration overwrites its 5000 ms interval with
        /// BufferCreateTimeout and resets it on each call, so two overlapping probes would disturb
        /// each other's timeout.
        /// </summary>
        private static TimeIntervalChecker msgPersistTimeChecker =
                                            new TimeIntervalChecker(5000);

        #region Static Methods

        /// <summary>
        /// Copies the playback fields of a sound item into a new NAMediaAttrs; the item's output
        /// group index goes into OutputDevice.
        /// </summary>
        public static NAMediaAttrs NAMediaAttrsFromSoundItemGet(SoundItem si)
        {
            NAMediaAttrs atrs = new NAMediaAttrs();
            atrs.SoundFile = si.SoundFile;
            atrs.OutputDevice = si.OutputGroupIndex;
            atrs.Name = si.Name;
            atrs.NaturalDuration = si.NaturalDuration;
            atrs.BufferSize = si.BufferSize;
            return atrs;
        }

        /// <summary>
        /// Starts the buffer worker as a background thread, so it won't keep the process alive, and
        /// returns its control block only after the worker has set IsStarted, IsCompleted or
        /// IsInvalid.
        /// </summary>
        public static SoundBufferThreadCB SoundBufferThreadCreate(SoundItem aSoundItem)
        {
            SoundBufferThreadCB soundBuffThreadCB = new SoundBufferThreadCB();
            soundBuffThreadCB.SoundItem = aSoundItem;

            SoundBufferThread soundBufferObject =
                new SoundBufferThread(soundBuffThreadCB);

            Thread soundBuffThread =
                new Thread(soundBufferObject.StartSoundBufferThread);

            soundBuffThreadCB.SndBuffThread = soundBufferObject;
            soundBuffThreadCB.ThreadObject = soundBuffThread;

            soundBuffThreadCB.ThreadObject.IsBackground = true;
            soundBuffThreadCB.ThreadObject.Start();

            Thread.Sleep(0);
            int ctr = 0;

            ctr = 0;
            bool done = true;
            // Polls every 25 ms. The loop has no timeout of its own, so the caller blocks until
            // one of the three flags turns true.
            do
            {
                Thread.Sleep(25);

                if (soundBuffThreadCB.IsStarted) done = false;
                if (soundBuffThreadCB.IsCompleted) done = false;
                if (soundBuffThreadCB.IsInvalid) done = false;

                ctr++;

            } while (done);

            return soundBuffThreadCB;
        }

        /// <summary>
        /// Asks the user by modal dialog. Only a Yes answer adds the extension, upper-cased; adding
        /// the same extension twice leaves a duplicate in the list.
        /// </summary>
        public static void PromptAddExtToAllowedTypes(string fileExt)
        {
            string message =
                "Do you want to add this File Extension to the list of " +
                "allowed audio file types. Click YES to Add it.";

            DialogResult result = System.Windows.Forms.MessageBox.Show(message,
                               "Add File Type to Allowed Types?",
                               MessageBoxButtons.YesNo,
                               MessageBoxIcon.Question);

            if (result == DialogResult.Yes)
            {
                fileExt = fileExt.ToUpper();
                userAudioExts.Add(fileExt);
            }
        }

        /// <summary>
        /// Takes the extension from the name, passes it through FileExtRemoveDot and looks it up in
        /// SSUtils.mediaTypeWave. A null name or an extension not in the list gives false.
        /// </summary>
        public static bool IsAllowedWaveFormat(string fileName)
        {
            bool status = false; string ext = "";
            int indexFound = 0;

            if (fileName != null)
            {
                ext = System.IO.Path.GetExtension(fileName);
                ext = SSUtils.FileExtRemoveDot(ext);

                indexFound =
                    SSUtils.IndexOfStringInArray(SSUtils.mediaTypeWave, ext, true);

                if (indexFound != NOT_FOUND)
                    status = true;
            }

            return status;
        }

        /// <summary>
        /// Same lookup as IsAllowedWaveFormat, but against SSUtils.mediaTypeAudio first.
        /// </summary>
        public static bool IsAllowedSoundFormat(string fileName)
        {
            bool status = false; string ext = "";
            int indexFound = 0;

            if (fileName != null)
            {
                ext = System.IO.Path.GetExtension(fileName);
                ext = SSUtils.FileExtRemoveDot(ext);

                indexFound =
                    SSUtils.IndexOfStringInArray(SSUtils.mediaTypeAudio, ext, true);

                if (indexFound != NOT_FOUND)
                    status = true;

                // Reached only when the built-in list misses; the user-added extensions get a
                // second chance.
                if (indexFound == NOT_FOUND)
                {
                    indexFound =
                        SSUtils.IndexOfStringInList(userAudioExts, ext, true);
                    if (indexFound != NOT_FOUND)
                        status = true;
                }
            }

            return status;
        }

        /// <summary>
        /// Has no setter, and nothing in this class assigns it, so it reads 0.
        /// </summary>
        private static int defaultDeviceIndex = 0;
        public static int DefaultDeviceIndex
        {
            get { return SoundDXManager.defaultDeviceIndex; }
        }

        /// <summary>
        /// Returns null for NOT_FOUND or for an index past the end of the device list; otherwise it
        /// returns the live object from the list, not a copy made here.
        /// </summary>
        public static DeviceAttrs DeviceAttrGet(int deviceIndex)
        {
            DeviceAttrs attrs = null;
            if (deviceIndex == NOT_FOUND)
                return attrs;

            if (deviceIndex > deviceAttrsList.Count - 1)
                return attrs;

            attrs = deviceAttrsList[deviceIndex];

            return attrs;
        }

        /// <summary>
        /// Returns the index unchanged when it lies in 0..Count-1 of outputGroups, else NOT_FOUND;
        /// with 3 groups, 2 gives 2 and 3 gives -1.
        /// </summary>
        public static int OutputGroupVerifyValidIndex(int outputGroupIdx)
        {
            if ((outputGroupIdx >= 0) &
                (outputGroupIdx < SoundDXManager.outputGroups.Count))
                return outputGroupIdx;

            return NOT_FOUND;
        }

        /// <summary>
        /// Builds a fresh group each call, pointing at device 0. The result is not added to
        /// outputGroups.
        /// </summary>
        public static OutputGroup OutputGroupGetPrimary()
        {
            OutputGroup og = new OutputGroup();
            og.Index = 0;
            og.devices[0] = 0;
            og.Name = "Output Group: Windows Default Playback Device";
            return og;
        }

        /// <summary>
        /// Builds one single-device group per device, plus an "All Devices" group when at least one
        /// device's DriverGuid differs from PRIMARY_DRIVER_GUID. The result is also stored in
        /// outputGroups. With 3 devices where device 0 is primary, groups 0–2 hold devices 0, 1 and
        /// 2, and group 3 holds {1, 2}.
        /// </summary>
        public static List<OutputGroup> OutputGroupsGetNewList()
        {
            int deviceCount = deviceAttrsList.Count;

            List<OutputGroup> pOutputGroups = new List<OutputGroup>();
            List<NameIntValuePair> pODevIdxs = new List<NameIntValuePair>();

            OutputGroup outputGroup = null;
            NameIntValuePair nameIXPair = null;
            DeviceAttrs attrs = null;

            // Its Index is the device count, so it lands right after the per-device groups when it
            // is appended at the end.
            OutputGroup allDevicesExceptPrimary = new OutputGroup();
            allDevicesExceptPrimary.Index = deviceCount;
            allDevicesExceptPrimary.Name = "Output Group: All Devices";

            for (int i = 0; i < deviceAttrsList.Count; i++)
            {
                outputGroup = new OutputGroup();
                outputGroup.Index = i;

                outputGroup.devices[0] = i;

                attrs = deviceAttrsList[i];
                // Only the first group is named from a device's LogicalName; the others are named
                // by number.
                if (i == 0)
                    outputGroup.Name = "Output Group: " + attrs.LogicalName;
                else
                    outputGroup.Name = "Output Group: " + i.ToString();

                pOutputGroups.Add(outputGroup);

                // DriverGuid is turned into a string here before being compared with the constant.
                if (PRIMARY_DRIVER_GUID != attrs.DriverGuid.ToString())
                {
                    nameIXPair = new NameIntValuePair(i);
                    pODevIdxs.Add(nameIXPair);                    
                }
            }

            int[] deviceIndexes = new int[pODevIdxs.Count];
            for (int i = 0; i < pODevIdxs.Count; i++)
                deviceIndexes[i] = pODevIdxs[i].IntValue;

            // With no non-primary devices the combined group is left out, so outputGroups then has
            // exactly one group per device.
            if (pODevIdxs.Count > 0)
            {
                allDevicesExceptPrimary.devices = deviceIndexes;
                pOutputGroups.Add(allDevicesExceptPrimary);
            }

            // Replaced as a whole, so any index into the old list (for example outputGroupDefault)
            // should be validated again afterwards.
            outputGroups = pOutputGroups;

            return pOutputGroups;
        }

        /// <summary>
        /// Compared for equality with DriverGuid to find the primary device; PRIMARY_DRIVER_NAME is
        /// the LogicalName that DeviceClearUserValues gives that device.
        /// </summary>
        public const string PRIMARY_DRIVER_GUID = "{00000000-0000-0000-0000-000000000000}";
        public const string PRIMARY_DRIVER_NAME = "Windows Default Playback Device";

        /// <summary>
        /// Fixed buffer of 100 ids. A zero entry marks where the filled part ends for
        /// MediaEndedListAddId's scan, and mediaEndAddPtr is built over slots 0 to 99.
        /// </summary>
        public static int[] mediaEndedIds = new int[100];
        public static RangeCounter mediaEndAddPtr = new RangeCounter(0, mediaEndedIds.Length - 1);

        /// <summary>
        /// Sets both references to the same list object, so later edits to its items are seen by
        /// SoundDXManager and SoundBufferThread alike.
        /// </summary>
        public static void DeviceAttrsListSet(List<DeviceAttrs> aDeviceAttrsList)
        {
            SoundDXManager.deviceAttrsList = aDeviceAttrsList;
            SoundBufferThread.deviceAttrsList = SoundDXManager.deviceAttrsList;
        }

        public static List<DeviceAttrs> DeviceAttrsListGet()
        {
            return SoundDXManager.deviceAttrsList;
        }

        /// <summary>
        /// The result is parallel to deviceAttrsList: entry i belongs to device i. The same holds
        /// for DeviceLogicalNamesGet.
        /// </summary>
        public static string[] DeviceSystemNamesGet()
        {
            string[] sNames = new string[deviceAttrsList.Count];
            int i = 0;

            foreach (DeviceAttrs dev in deviceAttrsList)
            {
                sNames[i] = dev.SystemName;
                i++;
            }

            return sNames;
        }

        public static string[] DeviceLogicalNamesGet()
        {
            string[] sNames = new string[deviceAttrsList.Count];
            int i = 0;

            foreach (DeviceAttrs dev in deviceAttrsList)
            {
                sNames[i] = dev.LogicalName;
                i++;
            }

            return sNames;
        }

        /// <summary>
        /// Starts the dialog in the last folder used. If the user cancels, the input name comes
        /// back unchanged. On OK the chosen file's folder is remembered for the next call.
        /// </summary>
        public static string GetFileOpenNameForWAV(string fileNameIn)
        {
            string fileOut = fileNameIn;
            FileDialogParms p = new FileDialogParms();
            p.FileName = fileNameIn;
            p.InitialDirectory = SoundDXManager.lastSoundFileOpenFolder;

            p.AddAllFilesFilterFirst = false;
            p.BuildFilter();
            p.Title = "Select Audio File";

            DialogResult repl = UIUtils.EZOpenFileDialog(p);
            if (repl == DialogResult.OK)
            {
                fileOut = p.FileName;
                SoundDXManager.lastSoundFileOpenFolder =
                    System.IO.Path.GetDirectoryName(fileOut);
            }

            return fileOut;
        }

        /// <summary>
        /// Indexes outputGroups directly, so the index must come from the current list; an
        /// out-of-range index throws ArgumentOutOfRangeException.
        /// </summary>
        public static StringBuilder OutputGroupGetDescription(int groupIndex)
        {
            StringBuilder sb = new StringBuilder();

            OutputGroup outGroup = outputGroups[groupIndex];
            sb.AppendLine(SSUtils.ParagraphTitle(outGroup.ToString()));
            sb.AppendLine("Contains " + outGroup.devices.Length.ToString() + " device(s).");
            sb.AppendLine(outGroup.GetGroupDeviceNames());

            return sb;
        }

        /// <summary>
        /// The counter i runs alongside the foreach, so each group is described by its position in
        /// outputGroups.
        /// </summary>
        public static StringBuilder OutputsAndDevicesView()
        {
            StringBuilder desc = new StringBuilder();

            desc.AppendLine(SSUtils.SectionHeading("Output Groups"));

            int i = 0;

            foreach (OutputGroup outputGroup in SoundDXManager.outputGroups)
            {
                desc.AppendLine(OutputGroupGetDescription(i).ToString());
                i++;
            }

            desc.AppendLine(SSUtils.SectionHeading("Devices"));
            DeviceAttrsPrint(SoundDXManager.deviceAttrsList, desc);

            return desc;
        }

        /// <summary>
        /// Appends the items of listWithNewItems whose DriverGuid is not yet in listToAddTo. Null
        /// or empty new lists return at once.
        /// </summary>
        public static void DeviceAddNewDevsNotAlreadyInList(
                               List<DeviceAttrs> listToAddTo,
                               List<DeviceAttrs> listWithNewItems)
        {
            if (listWithNewItems == null)
                return;

            if (listWithNewItems.Count == 0)
                return;

            if (listToAddTo == null)
                listToAddTo = new List<DeviceAttrs>();

            bool skip = true;

            foreach (DeviceAttrs inItem in listWithNewItems)
            {
                skip = false;
                // The inner loop also scans items appended earlier in this call, so a GUID
                // repeated inside listWithNewItems is added only once: new [A, B, A] into [B]
                // gives [B, A].
                foreach (DeviceAttrs addItem in listToAddTo)
                {
                    if (inItem.DriverGuid == addItem.DriverGuid)
                    {
                        skip = true;
                        break;
                    }
                }

                if (!skip)
                    listToAddTo.Add(inItem);
            }
        }

        /// <summary>
        /// Resets user-editable values: the primary device gets PRIMARY_DRIVER_NAME, every other
        /// device gets its SystemName, and every volume becomes 1000, the same as the VolumeHighEnd
        /// default.
        /// </summary>
        public static void DeviceClearUserValues(List<DeviceAttrs> aDeviceAttrsList)
        {
            foreach (DeviceAttrs dev in aDeviceAttrsList)
            {
                if (dev.DriverGuid == PRIMARY_DRIVER_GUID)
                    dev.LogicalName = PRIMARY_DRIVER_NAME;
                else dev.LogicalName = dev.SystemName;
                dev.Volume = 1000;
            }
        }

        /// <summary>
        /// Copies the LogicalName and Volume of the live devices into the matching entries of
        /// listToSaveTo, matched by DriverGuid. Entries with no live match keep their old values.
        /// </summary>
        public static void DeviceAttrsSaveUserValues(List<DeviceAttrs> listToSaveTo)
        {
            if (listToSaveTo == null)
                return;

            if (listToSaveTo.Count == 0)
                return;

            foreach (DeviceAttrs saveDev in listToSaveTo)
            {
                foreach (DeviceAttrs inDev in deviceAttrsList)
                {
                    if (saveDev.DriverGuid == inDev.DriverGuid)
                    {
                        saveDev.LogicalName = inDev.LogicalName;
                        saveDev.Volume = inDev.Volume;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The reverse of DeviceAttrsSaveUserValues: it writes saved names and volumes onto the
        /// live devices. There is no break, so every live device with a matching GUID is updated.
        /// </summary>
        public static void DeviceAttrsRestoreUserValues(List<DeviceAttrs> inputDevAttrsList)
        {
            if (inputDevAttrsList == null)
                return;

            if (inputDevAttrsList.Count == 0)
                return;

            foreach (DeviceAttrs restDev in inputDevAttrsList)
            {
                foreach (DeviceAttrs inDev in deviceAttrsList)
                {
                    if (restDev.DriverGuid == inDev.DriverGuid)
                    {
                        inDev.LogicalName = restDev.LogicalName;
                        inDev.Volume = restDev.Volume;
                    }
                }
            }
        }

        /// <summary>
        /// Reorders the live devices so that those named in driverGuidOrder come first, in that
        /// order, followed by the rest in their current order. Live [A, B, C] with order [C, X, A]
        /// becomes [C, A, B]; X matches nothing and is ignored.
        /// </summary>
        public static void DeviceAttrsRestoreOrder(List<string> driverGuidOrder)
        {
            if (driverGuidOrder == null)
                return;

            if (driverGuidOrder.Count == 0)
                return;

            List<DeviceAttrs> newDeviceOrder = new List<DeviceAttrs>();

            // IsProcessed is cleared first so marks left by an earlier call can't hide a device
            // from the second pass.
            foreach (DeviceAttrs inItem in deviceAttrsList)
                inItem.IsProcessed = false;

            foreach (string driverGuid in driverGuidOrder)
            {
                foreach (DeviceAttrs inItem in deviceAttrsList)
                {
                    if (driverGuid == inItem.DriverGuid)
                    {
                        newDeviceOrder.Add(inItem);
                        inItem.IsProcessed = true;
                    }
                }
            }

            // Devices not named in driverGuidOrder, such as newly attached ones, are kept rather
            // than dropped.
            foreach (DeviceAttrs inItem in deviceAttrsList)
            {
                if (!inItem.IsProcessed)
                {
                    inItem.IsProcessed = true;
                    newDeviceOrder.Add(inItem);
                }
            }

            // DeviceIndex is renumbered from 0 so that it matches each device's new position in
            // the list.
            int idx = 0;

            foreach (DeviceAttrs newItem in newDeviceOrder)
            {
                newItem.DeviceIndex = idx;
                idx++;
            }

            // Goes through DeviceAttrsListSet so that SoundBufferThread sees the new order too.
            SoundDXManager.DeviceAttrsListSet(newDeviceOrder);
        }

        /// <summary>
        /// Returns a list with the primary device first. Null input gives a new empty list. Empty
        /// input, or input whose first item is already primary, comes back as the same list object;
        /// otherwise a new list is built.
        /// </summary>
        public static List<DeviceAttrs> DeviceMovePrimaryToFirst(
                                       List<DeviceAttrs> aDeviceAttrsList)
        {
            List<DeviceAttrs> reordered = new List<DeviceAttrs>();

            if (aDeviceAttrsList == null)
                return reordered;

            if (aDeviceAttrsList.Count == 0)
                return aDeviceAttrsList;

            if (aDeviceAttrsList[0].DriverGuid == PRIMARY_DRIVER_GUID)
                return aDeviceAttrsList;
            
            // Only the first primary match is taken; the second loop then appends the non-primary
            // devices in their original order. With no primary device the result is a new list in
            // the same order.
            foreach (DeviceAttrs dev in aDeviceAttrsList)
            {
                if (dev.DriverGuid == PRIMARY_DRIVER_GUID)
                {
                    reordered.Add(dev);
                    break;
                }
            }

            foreach (DeviceAttrs dev in aDeviceAttrsList)
            {
                if (dev.DriverGuid != PRIMARY_DRIVER_GUID)
                    reordered.Add(dev);
            }
            return reordered;
        }

        /// <summary>
        /// Writes one titled block per device, numbered by its position in the list.
        /// </summary>
        private static void DeviceAttrsPrint(List<DeviceAttrs> aDeviceAttrsLst,
                                             StringBuilder desc)
        {
            for (int i = 0; i < aDeviceAttrsLst.Count; i++)
            {
                desc.AppendLine(SSUtils.ParagraphTitle("Device " + i.ToString()));
                desc.AppendLine("Logical Name: " + aDeviceAttrsLst[i].LogicalName);
                desc.AppendLine("System Name: " + aDeviceAttrsLst[i].SystemName);
                desc.AppendLine("Guid: " + aDeviceAttrsLst[i].DriverGuid);
                desc.AppendLine("Volume: " + aDeviceAttrsLst[i].VolumeInPercent + "%");
                desc.AppendLine("Initialized: " + aDeviceAttrsLst[i].IsInitialized.ToString());
            }
        }

        #region Media and State Methods

        /// <summary>
        /// Adds id unless it already appears before the first zero slot. It writes at
        /// mediaEndAddPtr and then bumps the pointer, so repeated ids are stored once.
        /// </summary>
        public static void MediaEndedListAddId(int id)
        {
            bool found = false;

            foreach (int idx in mediaEndedIds)
            {
                if (idx == 0)
                    break;
                if (idx == id)
                    found = true;
            }

            if (!found)
            {
                mediaEndedIds[mediaEndAddPtr.Value] = id;
                mediaEndAddPtr.Bump();
            }
        }

        /// <summary>
        /// Playing, InDelay and Paused count as active; STATE_PAUSED is active but fails
        /// IsStatusAPlayState.
        /// </summary>
        public static bool IsStatusAnActiveState(int status)
        {
            bool state = false;

            if ((status == SoundDXManager.STATE_PLAYING) |
                (status == SoundDXManager.STATE_INDELAY) |
                (status == SoundDXManager.STATE_PAUSED))
            {
                state = true;
            }
            return state;
        }

        /// <summary>
        /// Only Playing and InDelay count; the non-short-circuit | just evaluates all comparisons.
        /// </summary>
        public static bool IsStatusAPlayState(int status)
        {
            bool state = false;

            if ((status == SoundDXManager.STATE_PLAYING) |
                (status == SoundDXManager.STATE_INDELAY))
            {
                state = true;
            }
            return state;
        }

        /// <summary>
        /// Values below 10 are raised to 10, so setting 5 stores 10 and setting 50 stores 50.
        /// </summary>
        public static int SoundBufferPollingInterval
        {
            set
            {
                SoundDXManager.soundBufferPollingInterval = value;
                if (SoundDXManager.soundBufferPollingInterval < 10)
                    SoundDXManager.soundBufferPollingInterval = 10;
            }

            get { return SoundDXManager.soundBufferPollingInterval; }
        }
        private static int soundBufferPollingInterval = 10;

        /// <summary>
        /// Unlike SoundBufferPollingInterval, this setter stores any value without a lower limit.
        /// </summary>
        public static int SIPropsUIPollingInterval
        {
            set { SoundDXManager.siPropsUIPollingInterval = value; }
            get { return SoundDXManager.siPropsUIPollingInterval; }
        }
        private static int siPropsUIPollingInterval = 100;
        #endregion //Media and State Methods

        #region Volume

        public static bool VolumePopAdjust
        {
            get { return SoundDXManager.volumePopAdjust; }
            set { SoundDXManager.volumePopAdjust = value; }
        }
        private static bool volumePopAdjust = false;

        public static int VolumeLowEndLimit
        {
            set { SoundDXManager.volumeLowEndLimit = value; }
            get { return SoundDXManager.volumeLowEndLimit; }
        }
        private static int volumeLowEndLimit = 0;

        public static int VolumeHighEnd
        {
            set { SoundDXManager.volumeHighEnd = value; }
            get { return SoundDXManager.volumeHighEnd; }
        }
        /// <summary>
        /// Default 1000 is also the volume DeviceClearUserValues gives every device.
        /// </summary>
        private static int volumeHighEnd = 1000;

        public static int VolumeLastSet
        {
            set { SoundDXManager.volumeLastSet = value; }
            get { return SoundDXManager.volumeLastSet; }
        }
        private static int volumeLastSet = 0;

        public static int VolumeMaster
        {
            set { SoundDXManager.volumeMaster = value; }
            get { return SoundDXManager.volumeMaster; }
        }
        /// <summary>
        /// Static initializers run in textual order, and volumeHighEnd is declared above, so this
        /// starts at 1000; moving this line above volumeHighEnd would make it start at 0.
        /// </summary>
        private static int volumeMaster = volumeHighEnd;

        public static bool AutoFadeInOnPlay
        {
            get { return SoundDXManager.autoFadeInOnPlay; }
            set { SoundDXManager.autoFadeInOnPlay = value; }
        }
        private static bool autoFadeInOnPlay = false;

        public static bool AutoFadeInOnResume
        {
            get { return SoundDXManager.autoFadeInOnResume; }
            set { SoundDXManager.autoFadeInOnResume = value; }
        }
        private static bool autoFadeInOnResume = false;

        public static bool AutoFadeOutOnPause
        {
            get { return SoundDXManager.autoFadeOutOnPause; }
            set { SoundDXManager.autoFadeOutOnPause = value; }
        }
        private static bool autoFadeOutOnPause = false;

        public static bool AutoFadeOutOnStop
        {
            get { return SoundDXManager.autoFadeOutOnStop; }
            set { SoundDXManager.autoFadeOutOnStop = value; }
        }
        private static bool autoFadeOutOnStop = false;

        public static bool AutoFadeExcludePreempts
        {
            set { SoundDXManager.autoFadeExcludePreempts = value; }
            get { return SoundDXManager.autoFadeExcludePreempts; }
        }
        private static bool autoFadeExcludePreempts = true;

        public static bool AutoFadeUsePulseFrequency
        {
            set { SoundDXManager.autoFadeUsePulseFrequency = value; }
            get { return SoundDXManager.autoFadeUsePulseFrequency; }
        }
        private static bool autoFadeUsePulseFrequency = false;

        public static int AutoFadePulseFrequency
        {
            set { SoundDXManager.autoFadePulseFrequency = value; }
            get { return SoundDXManager.autoFadePulseFrequency; }
        }
        private static int autoFadePulseFrequency = 100;

        public static int AutoFadeVolumeBumpInPercent
        {
            get { return SoundDXManager.autoFadeVolumeBumpInPercent; }
            set { SoundDXManager.autoFadeVolumeBumpInPercent = value; }
        }
        private static int autoFadeVolumeBumpInPercent = 10;

        public static int VolumeBumpInPercent
        {
            get { return SoundDXManager.volumeBumpInPercent; }
            set { SoundDXManager.volumeBumpInPercent = value; }
        }
        private static int volumeBumpInPercent = 10;
        #endregion //Volume

        #region Mute and Pan

        /// <summary>
        /// Setting mute also forwards the value to NAudioManager; the getter reads only the local
        /// copy.
        /// </summary>
        public static bool IsMuted
        {
            set
            {
                SoundDXManager.isMuted = value;
                NAudioManager.IsMuted = value;
            }
            get { return SoundDXManager.isMuted; }
        }
        private static bool isMuted = false;

        public static int BufferCreateTimeout
        {
            set { SoundDXManager.bufferCreateTimeout = value; }
            get { return SoundDXManager.bufferCreateTimeout; }
        }
        /// <summary>
        /// Milliseconds. InitSoundFileNaturalDuration uses it as the longest wait for a duration.
        /// </summary>
        private static int bufferCreateTimeout = 10000;

        public static int PanMaster
        {
            get { return SoundDXManager.panMaster; }
            set
            {
                SoundDXManager.panMaster = value;
            }
        }
        private static int panMaster = 0;
        #endregion //Mute and Pan

        #region Device and Output Group Attrs

        public static bool IsOutputGroupDefaultValid
        {
            get { return SoundDXManager.isOutputGroupDefaultValid; }
            set { SoundDXManager.isOutputGroupDefaultValid = value; }
        }
        private static bool isOutputGroupDefaultValid = false;

        /// <summary>
        /// Setting the default group immediately re-validates it against outputGroups, which
        /// therefore must already exist.
        /// </summary>
        public static int OutputGroupDefault
        {
            get { return SoundDXManager.outputGroupDefault; }
            set
            {
                SoundDXManager.outputGroupDefault = value;
                OutputGroupDefaultValidate();
            }
        }
        private static int outputGroupDefault = 0;

        public static bool DeviceTryDefaultAsAlternate
        {
            get { return SoundDXManager.deviceTryDefaultAsAlternate; }
            set { SoundDXManager.deviceTryDefaultAsAlternate = value; }
        }
        private static bool deviceTryDefaultAsAlternate = true;

        public static bool OutputGroupTryDefaultAsAlternate
        {
            get { return SoundDXManager.outputGroupTryDefaultAsAlternate; }
            set { SoundDXManager.outputGroupTryDefaultAsAlternate = value; }
        }
        private static bool outputGroupTryDefaultAsAlternate = true;

        public static int DisplayMilliPrecision
        {
            get { return SoundDXManager.displayMilliPrecision; }
            set { SoundDXManager.displayMilliPrecision = value; }
        }
        private static int displayMilliPrecision = 1;

        #endregion //Device and Output Group Attrs

        #region Sound List

        public static string SoundListFileExt
        {
            get { return SoundDXManager.soundListFileExt; }
            set { SoundDXManager.soundListFileExt = value; }
        }
        private static string soundListFileExt = "slt";

        public static SoundList ReferenceSoundList
        {
            get { return SoundDXManager.referenceSoundList; }
            set { SoundDXManager.referenceSoundList = value; }
        }
        private static SoundList referenceSoundList = null;

        public static SoundList CurrSoundList
        {
            get { return SoundDXManager.currSoundList; }
            set { SoundDXManager.currSoundList = value; }
        }
        private static SoundList currSoundList = null;

        public static string LastSoundFileOpenFolder
        {
            get { return SoundDXManager.lastSoundFileOpenFolder; }
            set { SoundDXManager.lastSoundFileOpenFolder = value; }
        }
        private static string lastSoundFileOpenFolder = "";

        #endregion //Sound List

        #region Preferences

        public static Icon DXSoundIcon
        {
            get { return SoundDXManager.dXSoundIcon; }
            set { SoundDXManager.dXSoundIcon = value; }
        }
        private static Icon dXSoundIcon = null;

        public static ColorGroup SkinColor
        {
            get { return SoundDXManager.skinColor; }
            set { SoundDXManager.skinColor = value; }
        }
        private static ColorGroup skinColor = new ColorGroup();

        public static bool UseAppSkinColor
        {
            get { return SoundDXManager.useAppSkinColor; }
            set { SoundDXManager.useAppSkinColor = value; }
        }
        private static bool useAppSkinColor = false;

        public static bool ShowIds
        {
            get { return SoundDXManager.showIds; }
            set { SoundDXManager.showIds = value; }
        }
        private static bool showIds = false;

        public static bool ShowTooltips
        {
            get { return SoundDXManager.showTooltips; }
            set { SoundDXManager.showTooltips = value; }
        }
        private static bool showTooltips = true;

        public static bool ApplyStartAndEndMarkers
        {
            set { SoundDXManager.applyStartAndEndMarkers = value; }
            get { return SoundDXManager.applyStartAndEndMarkers; }
        }
        private static bool applyStartAndEndMarkers = true;

        public static bool ApplyFadeEffects
        {
            get { return SoundDXManager.applyFadeEffects; }
            set { SoundDXManager.applyFadeEffects = value; }
        }
        private static bool applyFadeEffects = true;

        public static bool ApplyPauseResumeAsMasterControl
        {
            get { return SoundDXManager.applyPauseResumeAsMasterControl; }
            set { SoundDXManager.applyPauseResumeAsMasterControl = value; }
        }
        private static bool applyPauseResumeAsMasterControl = true;

        /// <summary>
        /// Setting true turns off ApplyVolumeAsMasterControl. Setting false leaves the other flag
        /// alone, so both can end up false.
        /// </summary>
        public static bool ApplyVolumeFromDevice
        {
            set
            {
                if (value == true)
                    SoundDXManager.applyVolumeAsMasterControl = false;
                SoundDXManager.applyVolumeFromDevice = value;
            }
            get { return SoundDXManager.applyVolumeFromDevice; }
        }
        private static bool applyVolumeFromDevice = false;

        /// <summary>
        /// Mirror of ApplyVolumeFromDevice: the two flags are never both true after a true
        /// assignment through either setter.
        /// </summary>
        public static bool ApplyVolumeAsMasterControl
        {
            set
            {
                if (value == true)
                    SoundDXManager.applyVolumeFromDevice = false;
                SoundDXManager.applyVolumeAsMasterControl = value;
            }
            get { return SoundDXManager.applyVolumeAsMasterControl; }
        }
        private static bool applyVolumeAsMasterControl = true;

        public static bool ApplyPanAsMasterControl
        {
            set { SoundDXManager.applyPanAsMasterControl = value; }
            get { return SoundDXManager.applyPanAsMasterControl; }
        }
        private static bool applyPanAsMasterControl = true;
        
        public static int MarkerLeftGuidePosition
        {
            get { return SoundDXManager.markerLeftGuidePosition; }
            set { SoundDXManager.markerLeftGuidePosition = value; }
        }
        private static int markerLeftGuidePosition = 0;

        public static int MarkerRightGuidePosition
        {
            get { return SoundDXManager.markerRightGuidePosition; }
            // Stores the position first, then passes the default sound item to
            // SoundItemProperties.GuideMarkerPositionSet.
            set
            {
                SoundDXManager.markerRightGuidePosition = value;
                SoundItemProperties.GuideMarkerPositionSet(SoundDXManager.defaultSoundItem);
            }
        }
        private static int markerRightGuidePosition = 10000;

        #endregion //Preferences

        #region Show Parameters

        /// <summary>
        /// The name and value arrays in this region are parallel by index: sampleRateNames[3]
        /// "44100 Hz CD" goes with sampleRateValues[3], 44100.
        /// </summary>
        public static string[] channelsNames = new string[] { "Mono", "Stereo" };

        public static int[] channelsValues = new int[] { 1, 2 };

        public static string[] bitDepthNames = new string[] 
        { "8-Bit", "16-Bit", "24-Bit", "32-Bit" };

        public static int[] bitDepthValues = new int[] { 8, 16, 24, 32 };

        public static string[] sampleRateNames = new string[]
        { "8000 Hz Voice", "11025 Hz Voice", "22050 Hz Voice", "44100 Hz CD", "48000 Hz DVD",
          "96000 Hz Studio", "192000 Hz Studio"  };

        public static int[] sampleRateValues = new int[]
        { 8000, 11025, 22050, 44100, 48000, 96000, 192000 };
        #endregion //Show Parameters

        #region External Program List

        public static List<ExternalProgram> extPrograms = new List<ExternalProgram>();
        #endregion //External Program List

        #region Misc and Temporary use only - Do not use outside of DXSound class

        public static string SoundItemAct
        {
            get { return SoundDXManager.soundItemAct; }
            set { SoundDXManager.soundItemAct = value; }
        }
        private static string soundItemAct = "1";

        public static string SoundItemScene
        {
            get { return SoundDXManager.soundItemScene; }
            set { SoundDXManager.soundItemScene = value; }
        }
        private static string soundItemScene = "1";

        public static string SoundItemScriptPage
        {
            get { return SoundDXManager.soundItemScriptPage; }
            set { SoundDXManager.soundItemScriptPage = value; }
        }
        private static string soundItemScriptPage = "1";

        public static SoundItem DefaultSoundItem
        {
            get { return SoundDXManager.defaultSoundItem; }
            set { SoundDXManager.defaultSoundItem = value; }
        }
        /// <summary>
        /// One shared instance; MarkerRightGuidePosition's setter passes it to SoundItemProperties,
        /// so replacing it changes what that call affects.
        /// </summary>
        private static SoundItem defaultSoundItem = new SoundItem();

        public static string DefaultSoundItemName
        {
            get { return SoundDXManager.defaultSoundItemName; }
            set { SoundDXManager.defaultSoundItemName = value; }
        }
        private static string defaultSoundItemName = "Blank";

        public static bool FindIsCaseSensitive
        {
            set { SoundDXManager.findIsCaseSensitive = value; }
            get { return SoundDXManager.findIsCaseSensitive; }
        }
        private static bool findIsCaseSensitive = true;

        public static System.TimeSpan ZeroTimeSpan = new TimeSpan(0);
        #endregion //Misc

        /// <summary>
        /// Checks only that the index is below outputGroups.Count; with 4 groups, 3 is valid and 4
        /// is not.
        /// </summary>
        public static void OutputGroupDefaultValidate()
        {
            if (SoundDXManager.outputGroupDefault < SoundDXManager.outputGroups.Count)
                SoundDXManager.isOutputGroupDefaultValid = true;
            else
                SoundDXManager.isOutputGroupDefaultValid = false;
        }

        /// <summary>
        /// Opens the file in a WPF MediaPlayer and polls until the player reports a duration or
        /// BufferCreateTimeout runs out. On success it stores the duration on the item, resets its
        /// buffer sizes and markers, and returns it. On timeout the item is left as it was and a
        /// zero TimeSpan is returned.
        /// </summary>
        public static System.TimeSpan InitSoundFileNaturalDuration(SoundItem aSoundItem)
        {
            System.TimeSpan naturalDuration = new TimeSpan(0);

            System.Windows.Media.MediaPlayer mediaPlayer =
                new System.Windows.Media.MediaPlayer();

            string fileName = aSoundItem.SoundFile;

            // The Uri constructor needs an absolute path or URI; a relative file name throws
            // UriFormatException.
            Uri tempUri = new Uri(fileName);

            mediaPlayer.Open(tempUri);



            // Interval and reset must come before the loop, or the check would use a stale start
            // time or the 5000 ms default.
            msgPersistTimeChecker.IntervalInMillisecs =
                SoundDXManager.BufferCreateTimeout;

            msgPersistTimeChecker.Reset();

            bool loopFlag = true;
            System.Windows.Duration dur = new System.Windows.Duration();
            // Checks every 25 ms; the duration usually appears only after the player has loaded
            // the media.
            do
            {
                Thread.Sleep(25);
                dur = mediaPlayer.NaturalDuration;
                if (dur.HasTimeSpan)
                    loopFlag = false;

                if (msgPersistTimeChecker.IsExpired)
                    loopFlag = false;

            } while (loopFlag);


            System.Windows.Duration nDur = mediaPlayer.NaturalDuration;

            if (nDur.HasTimeSpan)
            {
                aSoundItem.NaturalDuration = mediaPlayer.NaturalDuration.TimeSpan;
                naturalDuration = aSoundItem.NaturalDuration;
                aSoundItem.ResetBufferSizesAndMarkers();
            }
            // Closed on both the success and the timeout path.
            mediaPlayer.Close();

            return naturalDuration;
        }

        /// <summary>
        /// Same parsing as M3UFile.Read, with different results. A wrong extension or a missing
        /// file returns null, a playlist with no usable audio returns an empty list, and otherwise
        /// the list holds absolute paths in playlist order.
        /// </summary>
        public static List<string> M3UFileGetFileNames(string fileName)
        {
            List<string> files = null;

            string fileExt = SSUtils.FileGetExtensionNoDot(fileName);
            fileExt = fileExt.ToUpper();

            if (fileExt != "M3U")
                return files;

            if (!File.Exists(fileName))
                return files;

            // Created only after both checks pass, so null means the playlist itself was rejected,
            // not that it was empty.
            files = new List<string>();

            string m3uFileDir = System.IO.Path.GetDirectoryName(fileName);
            string m3uFileObjPathName = "";

            ArrayList contents = SSUtils.ReadTextFile(fileName);

            string lstEl = "";
            foreach (object o in contents)
            {
                lstEl = o.ToString().Trim();
                if (lstEl == "")
                    continue;
                if (lstEl.IndexOf("#") == 0)
                    continue;


                try
                {
                    m3uFileObjPathName =
                        System.IO.Path.GetFullPath(System.IO.Path.Combine(m3uFileDir, lstEl));
                }
                catch (Exception)
                {
                    continue;
                }

                if (File.Exists(m3uFileObjPathName))
                {
                    if (SSUtils.FileMediaTypeIsAudio(m3uFileObjPathName))
                        files.Add(m3uFileObjPathName);
                }

            }

            return files;
        }

        /// <summary>
        /// Builds extended-M3U text: an #EXTM3U header, then per item an #EXTINF line with whole
        /// seconds and name, followed by the file path. An empty sound list returns null rather
        /// than a bare header.
        /// </summary>
        public static StringBuilder M3UCreatePlaylist(SoundList aSoundList)
        {
            StringBuilder createM3U = null;
            if (aSoundList.soundItems.Count == 0)
                return createM3U;

            createM3U = new StringBuilder();
            string tagPrefix = "#EXTINF:";
            int naturalDuration = 0; string title = "";

            createM3U.AppendLine("#EXTM3U");
            foreach (SoundItem si in aSoundList.soundItems)
            {
                // The cast truncates, so 185.7 seconds gives "#EXTINF:185, Intro" for an item
                // named Intro.
                naturalDuration = (int)si.NaturalDuration.TotalSeconds;
                title = tagPrefix + naturalDuration + ", " + si.Name;
                createM3U.AppendLine(title);
                createM3U.AppendLine(si.SoundFile);
            }

            return createM3U;
        }
        #endregion //Static Methods
    }
}
