/*
 * Enumerates the system's WaveOut playback and WaveIn capture devices into static DeviceAttrs
 * lists, and keeps each raw product name in a parallel list at the same position. DevicesAcquire
 * and DevicesAcquireWaveIn give each device a unique name and a GUID built from that name. On
 * Vista or later they then walk the active Core Audio endpoints and call ReplaceWithFriendlyName,
 * which swaps in endpoint friendly names and endpoint GUIDs. The playback list starts with an
 * extra default-device entry, so its positions run one ahead of WaveOut device numbers. All state
 * is static and shared by every caller.
 */
using System;
using System.Collections.Generic;

using Sollemex.CLibBase;
using Sollemex.Utils;
using Sollemex.UtilsBase;

using NAudioWF = NAudio.WindowsMediaFormat;
using NAudio.Wave;


namespace Sollemex.DXSound
{
    
    public class NAudioManager
    {
        //==============
        // Constants
        //==============
        const int NOT_FOUND = -1;
        /// <summary>
        /// Integer volumes are divided by this to give NAudio's float level, so 1000 maps to 1.0.
        /// </summary>
        const int VOL_NORMALIZED_RANGE = 1000;

        //===============================
        //==== Static Fields 
        //===============================
        private static bool isMuted = false;
        /// <summary>
        /// Refreshed by the constructor. DevicesAcquire also refreshes deviceCount, while
        /// DevicesAcquireWaveIn reads WaveIn.DeviceCount into a local and leaves deviceCountWaveIn
        /// as it was.
        /// </summary>
        private static int deviceCount = 0;
        private static int deviceCountWaveIn = 0;
        /// <summary>
        /// Raw product names in the same order as deviceAttrsList, with the default entry's name at
        /// position 0. ReplaceWithFriendlyName looks names up by position, so the two lists must
        /// stay aligned.
        /// </summary>
        public static List<string> deviceNamesOnInit = new List<string>();
        /// <summary>
        /// Same role for deviceAttrsListWaveIn, which has no default entry.
        /// </summary>
        public static List<string> deviceNamesOnInitWaveIn = new List<string>();
        public static List<Utils.DeviceAttrs> deviceAttrsList = new List<Utils.DeviceAttrs>();
        public static List<Utils.DeviceAttrs> deviceAttrsListWaveIn = new List<Utils.DeviceAttrs>();
        //===============================
        //==== Static Accessor Methods
        //===============================
        public delegate void theMessageCallbackHandler(string message, Utils.Severity severity, bool logMsg);
        private static theMessageCallbackHandler messageUICallbackHandler = null;
        public static theMessageCallbackHandler MessageUICallbackHandler { get { return messageUICallbackHandler; } set { messageUICallbackHandler = value; } }

        public static bool IsMuted { get { return isMuted; } set { isMuted = value; } }
        public static int DeviceCount { get { return deviceCount; } }
        public static int DeviceCountWaveIn { get { return deviceCountWaveIn; } set { deviceCountWaveIn = value; } }
        
        //=========================
        //=== Constructor
        //=========================
        public NAudioManager()
        {
            // An instance only refreshes the static device counts; the lists stay empty until
            // DevicesAcquire or DevicesAcquireWaveIn runs.
            deviceCount = WaveOut.DeviceCount;
            deviceCountWaveIn = WaveIn.DeviceCount;
        }

        //======================================
        //=== VerifyValidDevice()
        //======================================
        public static int VerifyValidDevice(int deviceIndex)
        {
            // Bounds are checked against the playback list, which counts the default entry. With
            // three WaveOut devices, valid indexes are 0 to 3. Before DevicesAcquire runs the list
            // is empty, so every index gives NOT_FOUND.
            if ((deviceIndex >= deviceAttrsList.Count) | (deviceIndex < 0))
            {
                return NOT_FOUND;
            }
            return deviceIndex;
        }

        //=====================================
        //=== IsAllowedNAudioFormat()    ======
        //=====================================
        // Checks to see if the extension specified is a supported NAudio format.
        public static bool IsAllowedNAudioFormat(string fileName)
        {
            bool rVal = false;
   
	        string tExt = "";
	        int tInd = 0;
	        // A null file name returns false without calling Path.GetExtension.
	        if (fileName != null)
		    {
		        tExt = System.IO.Path.GetExtension(fileName);
		        tExt = SSUtils.FileExtRemoveDot(tExt);
                // The extension, with its dot stripped, is looked up in SSUtils.mediaTypeNAudio;
                // any index other than NOT_FOUND counts as supported.
                tInd = SSUtils.IndexOfStringInArray(SSUtils.mediaTypeNAudio, tExt, true);
				if (tInd != NOT_FOUND)
				{
					rVal = true;
				}
		    }
	        return rVal;
        }

        //=======================================
        //=== DevicesAcquireWaveIn()          ===
        //=======================================
        public static void DevicesAcquireWaveIn()
        {
            // A new list object replaces the old one, so a caller still holding the previous names
            // list keeps the old names; the attrs list is cleared and reused instead.
            deviceNamesOnInitWaveIn = new List<string>();

            int waveInDevices = WaveIn.DeviceCount;
            Utils.DeviceAttrs tDeviceAttrs;

            string tName = "";
            string hashInput = "";

            deviceAttrsListWaveIn.Clear();
            for (int waveInDevice = 0; waveInDevice < waveInDevices; waveInDevice++)
            {
                WaveInCapabilities deviceInfo = WaveIn.GetCapabilities(waveInDevice);
                deviceNamesOnInitWaveIn.Add(deviceInfo.ProductName);
                tDeviceAttrs = new Utils.DeviceAttrs();
                // The stored name is made unique against entries already added. The names list
                // keeps the raw product name, which ReplaceWithFriendlyName later compares.
                tName = Identify.NameGetUnique(deviceInfo.ProductName, deviceAttrsListWaveIn);
                tDeviceAttrs.SystemName = tName;
                tDeviceAttrs.LogicalName = tName;

                tDeviceAttrs.DeviceId = waveInDevice;
                // Capture has no default entry, so list position, DeviceIndex and WaveIn device
                // number are all equal.
                tDeviceAttrs.DeviceIndex = waveInDevice;

                // The lowercased result must parse as a Guid. Otherwise the Guid constructor
                // throws FormatException and acquisition stops with the list partly filled.
                hashInput = CUtils.Ch(tName);
                hashInput = hashInput.ToLower();
                Guid guid = new Guid(hashInput);
                // Format B wraps the GUID in braces, the same form as the endpoint ID suffix taken
                // below.
                tDeviceAttrs.DriverGuid = guid.ToString("B");
                tDeviceAttrs.Enabled = true;
                tDeviceAttrs.IsProcessed = false;

                deviceAttrsListWaveIn.Add(tDeviceAttrs);
            }

            // Replace generic driver names with friendly names
            // Somewhat fragile algorithm will operate properly when the enumerator is in the same order as the wavein device enumerator
            if (SSUtils.IsOSWindowsVistaOrHigher)
            {
                string tEndPointId;
                string deviceGuidString;
                int tLastId;
                NAudio.CoreAudioApi.MMDeviceEnumerator devEnum = new NAudio.CoreAudioApi.MMDeviceEnumerator();
                // Only active capture endpoints are listed. Each endpoint is offered in turn and
                // claims at most one entry that is not yet processed.
                NAudio.CoreAudioApi.MMDeviceCollection endPoints = devEnum.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.DeviceState.Active);
                string friendlyName = "";
                int index = 0;
                foreach (NAudio.CoreAudioApi.MMDevice endPoint in endPoints)
                {
                    tDeviceAttrs = deviceAttrsListWaveIn[index];
                    tEndPointId = endPoint.ID;
                    // The endpoint GUID is the text after the last dot, so an ID shaped like
                    // {0.0.1.00000000}.{guid} yields {guid}. An ID with no dot yields the whole
                    // ID, since LastIndexOf gives -1 and the start becomes 0.
                    tLastId = tEndPointId.LastIndexOf(".") + 1;
                    deviceGuidString = tEndPointId.Substring(tLastId); 
                    friendlyName = endPoint.FriendlyName;
                    // check to see if names match 
                    ReplaceWithFriendlyName(friendlyName, deviceGuidString, deviceAttrsListWaveIn, deviceNamesOnInitWaveIn);
                    index += 1;
                }
            }

            // Initialize Ids
            foreach (Utils.DeviceAttrs deviceAttrs in deviceAttrsListWaveIn)
            {
                deviceAttrs.IsInitialized = true;
                deviceAttrs.Id2 = Identify.Id2GetUnique(deviceAttrsListWaveIn);
            }
        }

        //=======================================
        //=== DevicesAcquire()          ===
        //=======================================
        public static void DevicesAcquire()
        {
            deviceNamesOnInit = new List<string>();


            // Do WaveOut devices (include the default device "Primary Sound Driver").
            Guid tNullGuid = new Guid();
            string tGuidString = tNullGuid.ToString("B");

            deviceAttrsList.Clear();
            Utils.DeviceAttrs tDeviceAttrs = new Utils.DeviceAttrs();
            tDeviceAttrs.SystemName = "Primary Sound Driver";
            tDeviceAttrs.LogicalName = "Windows Default Playback Device";
            tDeviceAttrs.DeviceId = 0;
            tDeviceAttrs.DeviceIndex = 0;
            tDeviceAttrs.DriverGuid = tGuidString;
            tDeviceAttrs.Enabled = true;
            // Adding this entry first shifts every real device down one position, so WaveOut
            // device n sits at position n+1.
            deviceAttrsList.Add(tDeviceAttrs);
            deviceNamesOnInit.Add(tDeviceAttrs.SystemName);

            int index = 0;
            // Refreshed here so the count matches the list built below.
            deviceCount = WaveOut.DeviceCount;

            string tName = "";
            string hashInput = "";
            for (int waveOutDevice = 0; waveOutDevice < deviceCount; waveOutDevice++)
            {
                WaveOutCapabilities deviceInfo = WaveOut.GetCapabilities(waveOutDevice);
                deviceNamesOnInit.Add(deviceInfo.ProductName);
                tDeviceAttrs = new Utils.DeviceAttrs();
                tName = Identify.NameGetUnique(deviceInfo.ProductName, deviceAttrsList);
                
                tDeviceAttrs.SystemName = tName;
                tDeviceAttrs.LogicalName = tName;

                tDeviceAttrs.DeviceId = waveOutDevice;
                // index stays equal to waveOutDevice, so DeviceIndex is the entry's list position;
                // for example, WaveOut device 2 gets DeviceIndex 3.
                tDeviceAttrs.DeviceIndex = index + 1;       // Device Id is 0 based on base 1.

                hashInput = CUtils.Ch(tName);
                hashInput = hashInput.ToLower();
                Guid guid = new Guid(hashInput);
                tDeviceAttrs.DriverGuid = guid.ToString("B");
                tDeviceAttrs.Enabled = true;
                tDeviceAttrs.IsProcessed = false;

                deviceAttrsList.Add(tDeviceAttrs);
                index += 1;
            }

            // Replace generic driver names with friendly names
            // Somewhat fragile algorithm will operate properly when the enumerator is in the same order as the waveout device enumerator
            if (SSUtils.IsOSWindowsVistaOrHigher)
            {
                string tEndPointId;
                string deviceGuidString;
                int tLastId;
                NAudio.CoreAudioApi.MMDeviceEnumerator devEnum = new NAudio.CoreAudioApi.MMDeviceEnumerator();
                // Render endpoints are matched against the full list, including the default entry
                // at position 0, whose stored name is compared like any other.
                NAudio.CoreAudioApi.MMDeviceCollection endPoints = devEnum.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
                string friendlyName = "";
                index = 0;
                foreach (NAudio.CoreAudioApi.MMDevice endPoint in endPoints)
                {
                    tDeviceAttrs = deviceAttrsList[index];
                    tEndPointId = endPoint.ID;
                    tLastId = tEndPointId.LastIndexOf(".") + 1;
                    deviceGuidString = tEndPointId.Substring(tLastId);
                    friendlyName = endPoint.FriendlyName;
                    // check to see if names match 
                    ReplaceWithFriendlyName(friendlyName, deviceGuidString, deviceAttrsList, deviceNamesOnInit);
                    index += 1;
                }
            }

            // Initialize Ids
            foreach(Utils.DeviceAttrs deviceAttrs in deviceAttrsList)
            {
                deviceAttrs.IsInitialized  = true;
                deviceAttrs.Id2 = Identify.Id2GetUnique(deviceAttrsList);
            }
                    
        }

        //================================
        //=== ReplaceWithFriendlyName() ==
        //================================
        public static void ReplaceWithFriendlyName(string friendlyName, string guidId,
            List<Utils.DeviceAttrs> aDeviceAttrsList, List<string> namesOnInit )
        {
            // Walks the list in order, skipping processed entries. The endpoint goes to the first
            // entry whose raw name equals the friendly name or matches it over the shorter of the
            // two lengths. An earlier prefix match therefore wins over a later exact match, and if
            // nothing matches no entry changes.
            int tLength = 0;
            string tDeviceName = "";
            // Counts every entry, processed or not, so it stays on the current entry's position in
            // namesOnInit.
            int index = 0;
            
            foreach (Utils.DeviceAttrs tDeviceAttrs in aDeviceAttrsList)
            {
                if (tDeviceAttrs.IsProcessed == false)
                {
                    tDeviceName = namesOnInit[index];

                    // An exact match keeps the entry's unique name and takes only the endpoint
                    // GUID.
                    if (tDeviceName == friendlyName)
                    {
                        tDeviceAttrs.DriverGuid = guidId;
                        tDeviceAttrs.IsProcessed = true;
                        // One endpoint names one device, so devices of the same name are paired
                        // with the endpoints in turn.
                        return;
                    }
                    else
                    {
                        // Prefix match example: raw name "Speakers (USB Audio" (19 characters) and
                        // friendly name "Speakers (USB Audio Device)" are compared over 19
                        // characters. They match, and the entry is renamed to the friendly name.
                        tLength = Math.Min(tDeviceName.Length, friendlyName.Length);
                        if (tDeviceName.Substring(0, tLength) == friendlyName.Substring(0, tLength))
                        {
                            // Need to update name in case there is multiple version in the list
                            friendlyName = Identify.NameGetUnique(friendlyName, aDeviceAttrsList);
                            tDeviceAttrs.SystemName = friendlyName;
                            tDeviceAttrs.LogicalName = friendlyName;
                            tDeviceAttrs.DriverGuid = guidId;
                            tDeviceAttrs.IsProcessed = true;
                            return;
                        }
                    }
                }
                index += 1;
            }
        }

       
        //==========================
        //=== GetNAVolume() ========
        //==========================
        public static float GetNAVolume(int volumeIn)
        {
            // The cast comes before the division, so it is done in floating point: 500 gives 0.5,
            // whereas integer division would give 0 for anything below 1000.
            return (float) volumeIn / VOL_NORMALIZED_RANGE;
        }
    }
}
