/*
 * Holds one cue: its audio file and the name derived from it, playback options (volume cap, pan,
 * looping, multi-play, pre- and post-delay, output group, driver), script placement fields, and
 * the start, end and list markers on its timeline. BufferSize comes from NaturalDuration in
 * milliseconds, and the trim and guide methods clamp marker positions against it, so
 * NaturalDuration must be set before markers are trimmed or moved. Setting SoundFile renames the
 * item, and Driver is checked against the current file, so the file should be assigned first.
 * Clone deep-copies the markers and gives the copy a fresh Id2.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;
using Sollemex.CLibBase;
using Sollemex.WaveCruncher;
using System.IO;

namespace Sollemex.DXSound 
{
    [Serializable]
    public class SoundItem : ICloneable, IIdentify
    {
        public DateTime LastUpdate
        {
            get { return lastUpdate; }
            set { lastUpdate = value; }
        }

        /// <summary>
        /// Set when the object is created; nothing in this class updates it afterwards.
        /// </summary>
        private DateTime lastUpdate = DateTime.Now;

        public string versionRel = "0.0";

        /// <summary>
        /// The getter replaces a null field with an empty list, so reading Markers never returns
        /// null even after the setter stored null.
        /// </summary>
        public List<Marker> Markers 
        {
            get 
            {
                if (markers == null) {markers = new List<Marker>();}
                return markers;
            }
            set {markers = value;}
        }

        List<Marker> markers = new List<Marker>();

        public Marker MarkerStart
        {
            get { return markerStart; } 
            set { markerStart = value;}
        }

        public Marker MarkerEnd
        {
            get { return markerEnd; } 
            set { markerEnd = value;}
        }

        public int Category
        {
            get { return category;} 
            set { category = value;}
        }
        public int BufferLengthV1
        {
            get { return bufferLength;} 
            set { bufferLength = value;}
        }

        public int BufferLocation
        {
            get { return bufferLocation;} 
            set { bufferLocation = value;}
        }

        public int OutputGroupIndex
        {
            get { return outputGroupIndex;} 
            set { outputGroupIndex = value;}
        }

        public bool UseOutputGroup
        {
            get { return useOutputGroup;} 
            set { useOutputGroup = value;}
        }

        public int VolumeMax
        {
            get { return volumeMax;} 
            set { volumeMax = value;}
        }

        /// <summary>
        /// Uses &gt;= rather than == so that a cap lowered below the current volume still reports
        /// the item as at maximum.
        /// </summary>
        public bool IsVolumeAtMaximum
        {
            get
            {
                if (volume >= volumeMax)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public int volAutoSpeed = 10;

        public int Volume
        {
            get {return volume;} 
            // Values above VolumeMax are ignored and the old volume is kept; there is no lower
            // bound. With VolumeMax 800, setting 900 leaves the volume unchanged.
            set { if (value <= VolumeMax) { volume = value; }}
        }

        public int panAutoSpeed = 10;
        public int Pan
        {
            get { return pan;} 
            set { pan = value;}
        }

        /// <summary>
        /// Read-only and truncated to whole milliseconds, so a NaturalDuration of 2500.7 ms gives
        /// 2500; it is 0 until NaturalDuration is set.
        /// </summary>
        public int BufferSize
        {
            get { return (int)naturalDuration.TotalMilliseconds; }
        }


        public bool UseFxEffects
        {
            get { return useFxEffects;} 
            set { useFxEffects = value;}
        }

        public string ScriptPage
        {
            get { return scriptPage;} 
            set { scriptPage = value;}
        }

        public string Act
        {
            get { return act;} 
            set { act = value;}
        }

        public string Scene
        {
            get { return scene;} 
            set { scene = value;}
        }

        /// <summary>
        /// Text and Name read and write the same name field.
        /// </summary>
        public string Text
        {
            get { return name;} 
            set { name = value;}
        }

        public int Id2
        {
            get { return id2;} 
            set { id2 = value;}
        }

        public int Id
        {
            get { return id;} 
            set { id = value;}
        }

        public int Index
        {
            get { return index;} 
            set { index = value;}
        }


        public string ProgramId
        {
            get { return programId; }
            set { programId = value; }
        }

        public int ScriptId
        {
            get { return scriptId;} 
            set { scriptId = value;}
        }

        public int Driver
        {
            get { return driver; }
            // The requested value passes through DriverValidate, so reading Driver back can return
            // Cruncher instead of the value assigned.
            set { driver = DriverValidate(value); }
        }

        /// <summary>
        /// Returns Cruncher unless NAudio was requested and the current soundFile passes the NAudio
        /// format check; any other requested code also becomes Cruncher. Changing SoundFile later
        /// does not re-run this check.
        /// </summary>
        private int DriverValidate(int formatIn)
        {
            int theFormat = (int)SoundDriver.Cruncher;
            if (formatIn == (int)SoundDriver.NAudio)
            {
                if (NAudioManager.IsAllowedNAudioFormat(soundFile))
                {
                    theFormat = formatIn;
                }
            }

            return theFormat;
        }

        public bool AutoFadeExclude
        {
            get { return autoFadeExclude; }
            set { autoFadeExclude = value; }
        }

        public int ItemType
        {
            get { return itemType; }
            set { itemType = value; }
        }

        public bool FadeInAuto
        {
            get { return fadeInAuto; }
            set { fadeInAuto = value; }
        }

        public bool FadeOutAuto
        {
            get { return fadeOutAuto; }
            set { fadeOutAuto = value; }
        }

        public bool Looping
        {
            get { return looping; } 
            set { looping = value;}
        }

        public bool RestoreVolumeOnReplay
        {
            get { return restoreVolumeOnReplay; } 
            set { restoreVolumeOnReplay = value;}
        }


        public bool IsMultiPlay
        {
            get { return isMultiPlay; } 
            set { isMultiPlay = value;}
        }

        public int PlayMultipler
        {
            get { return playMultipler; } 
            set { playMultipler = value;}
        }

        public bool IsPreemptive
        {
            get { return isPreemptive; } 
            set { isPreemptive = value;}
        }

        public bool UsePreDelay
        {
            get { return usePreDelay; } 
            set { usePreDelay = value;}
        }
        public int PreDelay
        {
            get { return preDelayInMilliSeconds; } 
            set { preDelayInMilliSeconds = value;}
        }

        public bool UsePostDelay
        {
            get { return useDelay; } 
            set { useDelay = value;}
        }
        public int PostDelay
        {
            get { return delayInMilliSeconds; } 
            set { delayInMilliSeconds = value;}
        }



        public string SoundFile
        {
            get { return soundFile;} 
            set 
            { 
                // Assigning a file also overwrites Name, so a custom name set earlier is replaced.
                soundFile = value;
                SetSoundFilename();
            }
        }

        public string Description
        {
            get { return description;} 
            set { description = value;}
        }

        public string Name
        {
            get { return name;} 
            set { name = value;}
        }

        string name = "";

        public const int PRE_DELAY = 1;
        public const int POST_DELAY = 2;

        /// <summary>
        /// Indexed by the TYPE_ constants below.
        /// </summary>
        public static string[] typeNames = new string[] { "Sound Item", "Run Script", "Start External Program" };

        public const int TYPE_SOUNDITEM = 0;
        public const int TYPE_RUNSCRIPT = 1;
        public const int TYPE_EXTPROGRAM = 2;

        Marker markerStart;
        Marker markerEnd;
        int category;
        int bufferLength;
        int bufferLocation;
        int outputGroupIndex;
        bool useOutputGroup;
        int volumeMax = SoundDXManager.VolumeHighEnd;
        int volume = SoundDXManager.VolumeHighEnd;
        int pan;
        bool useFxEffects;

        int id2;
        int id;
        int index;

        /// <summary>
        /// These two statics are shared by every SoundItem and switch parts of ToString on or off
        /// for all items at once.
        /// </summary>
        [NonSerialized]
        static bool includeDurationInToString = false;

        [NonSerialized]
        static bool includeIndexInToString = true;

        public static bool IncludeDurationInToString
        {
            get { return includeDurationInToString; }
            set { includeDurationInToString = value; }
        }

        public static bool IncludeIndexInToString
        {
            get { return includeIndexInToString; }
            set { includeIndexInToString = value; }
        }


        /// <summary>
        /// Zero until set; BufferSize and all marker clamping depend on it.
        /// </summary>
        TimeSpan naturalDuration = new TimeSpan(0);

        public TimeSpan NaturalDuration
        {
            get { return naturalDuration; } 
            set { naturalDuration = value; }
        }

        string scriptPage = "1";
        string act = "1";
        string scene = "1";
        int scriptId;

        string programId = "";

        int driver;

        bool autoFadeExclude;
        int itemType;
        bool fadeInAuto;
        bool fadeOutAuto;
        bool looping;

        bool restoreVolumeOnReplay = true;

        bool isMultiPlay;

        int playMultipler = 2;


        bool isPreemptive;

        private bool usePreDelay = false;
        private int preDelayInMilliSeconds;

        private bool useDelay = false;
        private int delayInMilliSeconds;


        private bool loopSeamless;
        string soundFile = string.Empty;

        string description = "";

        /// <summary>
        /// Takes a new Id2 and copies the manager's current act, scene and script page values.
        /// Start and end markers come from the factory, so both begin disabled.
        /// </summary>
        public SoundItem()
        {
            id2 = SSUtils.GetStandardIdInt();

            act = SoundDXManager.SoundItemAct;
            scene = SoundDXManager.SoundItemScene;
            scriptPage = SoundDXManager.SoundItemScriptPage;
            Markers = new List<Marker>();

            markerStart = Marker.FadeMarkerFactoryGetNew(Marker.START_AT);
            markerEnd = Marker.FadeMarkerFactoryGetNew(Marker.END_AT);
        }

        /// <summary>
        /// Repairs null members in place. Replacement markers are built directly rather than
        /// through the factory, so they keep Marker's field defaults (Apply false, full volume).
        /// </summary>
        public void InitNullMarkers()
        {

            if (Markers == null)
            {
                Markers = new List<Marker>();
            }

            if (markerEnd == null)
            {
                markerEnd = new Marker();
                markerEnd.MarkerType = Marker.END_AT;
            }

            if (markerStart == null)
            {
                markerStart = new Marker();
                markerStart.MarkerType = Marker.START_AT;
            }

        }

        /// <summary>
        /// Resets only delay, multi-play, looping and multiplier settings and draws a new Id2;
        /// volume, markers, file and name are kept.
        /// </summary>
        public void ResetToDefaults()
        {
            UsePostDelay = false;
            IsMultiPlay = false;
            Looping = false;
            PostDelay = 0;
            PlayMultipler = 2;
            Id2 = SSUtils.GetStandardIdInt();
        }

        private void SetSoundFilename()
        {
            // Trimming comes before the empty check, so a whitespace-only path takes the default
            // name. For "C:\sfx\door.wav" the name becomes "door".
            soundFile = soundFile.Trim();
            if (soundFile != "")
            {
                name = Path.GetFileNameWithoutExtension(soundFile);
            }
            else
            {
                name = SoundDXManager.DefaultSoundItemName;
            }
        }

        public bool LoopSeamless
        {
            get { return loopSeamless; }
            set { loopSeamless = value; }
        }

        /// <summary>
        /// Null markers are repaired first because AllMarkersTrim dereferences the start and end
        /// markers.
        /// </summary>
        public void ResetBufferSizesAndMarkers()
        {
            InitNullMarkers();
            AllMarkersTrim();
        }

        /// <summary>
        /// Fragments are appended in a fixed order after the output group; for output 0, looping
        /// and multi-play 2 the result is " Output 0, Loop, Multi-Play 2".
        /// </summary>
        public string GetModifierSummary()
        {
            string result = "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(" Output " + outputGroupIndex.ToString());

            if (looping)
            {
                sb.Append(", Loop");
            }
            
            if (isMultiPlay)
            {
                sb.Append(", Multi-Play " + playMultipler.ToString());
            }
            
            if (useDelay)
            {
                sb.Append(", Post-Delay " + SSUtils.GetFormattedTime
                    (delayInMilliSeconds,SoundDXManager.DisplayMilliPrecision,PositionDisplayFormat.Terse));
            }
            
            if (usePreDelay)
            {
                sb.Append(", Pre-Delay " + SSUtils.GetFormattedTime
                    (preDelayInMilliSeconds,SoundDXManager.DisplayMilliPrecision,PositionDisplayFormat.Terse));                    
            }

            if (isPreemptive)
            {
                sb.Append(", Preemptive");
            }

            if (sb.Length > 0)
            {
                result = sb.ToString();
            }

            return result;

        }

        #region Clone Support
        public object Clone()
        {
            // MemberwiseClone shares reference fields, so the marker list and both edge markers
            // are replaced with copies, while strings stay shared. The copy gets a new Id2.
            // markerStart and markerEnd must be non-null, for example after InitNullMarkers.
            SoundItem clone = (SoundItem)this.MemberwiseClone();
            clone.Id2 = SSUtils.GetStandardIdInt();
            clone.Markers = Marker.CloneMarkerList(this.markers);
            clone.markerStart = (Marker)this.markerStart.Clone();
            clone.markerEnd = (Marker)this.markerEnd.Clone();
            return clone;
        }

        #endregion



        #region Utilities

        public override string ToString()
        {
            string result = "";
            string idString = "";
            string pref = "";
            string postf = "";

            if (SoundDXManager.ShowIds)
            {
                idString = " Id: " + id2.ToString();
            }

            if (includeIndexInToString)
            {
                // Index is zero-based but shown one-based, so Index 0 prints as "1. ".
                pref = (index + 1).ToString() + ". ";    
            }

            if (includeDurationInToString)
            {
                postf = SSUtils.GetFormattedTime(NaturalDuration, 0, PositionDisplayFormat.Terse);
                postf = " (" + postf + ")";
            }

            result = pref + name + idString + postf;
            return result;

        }

        #endregion

        /// <summary>
        /// Clamps the end, start and every list marker to BufferSize; none of them may be null.
        /// </summary>
        private void AllMarkersTrim()
        {
            MarkerPositionTrimToBufferSize(markerEnd);
            MarkerPositionTrimToBufferSize(markerStart);
            foreach (Marker m in markers)
            {
                MarkerPositionTrimToBufferSize(m);
            }
        }


        /// <summary>
        /// Caps the left guide at the buffer length; with BufferSize 3000, a guide of 4500 gives
        /// 3000.
        /// </summary>
        public int LeftGuidePositionCalc(int leftGuideInMillisec)
        {
            int posIn = leftGuideInMillisec;

            if (posIn > BufferSize)
            {
                posIn = BufferSize;
            }

            return posIn;

        }

        /// <summary>
        /// The right guide is measured back from the end. With BufferSize 10000 and a guide of 1500
        /// the result is 8500, and any guide at or beyond the buffer length gives 0.
        /// </summary>
        public int RightGuidePositionCalc(int rightGuideInMillisec)
        {
            int offsetPart = 0;
            int bufferLength = BufferSize;

            offsetPart = bufferLength - rightGuideInMillisec;
            if (offsetPart <= 0)
            {
                offsetPart = 0;
            }

            return offsetPart;

        }

        /// <summary>
        /// With master control on, the manager's master volume replaces this item's volume, but
        /// VolumeMax still caps it: master 1000 with VolumeMax 700 gives 700.
        /// </summary>
        public int VolumeEffective()
        {
            int localVolume = this.Volume;

            if (SoundDXManager.ApplyVolumeAsMasterControl)
            {
                localVolume = SoundDXManager.VolumeMaster;
            }

            if (localVolume > VolumeMax)
            {
                localVolume = VolumeMax;
            }

            return localVolume;

        }

        #region Marker Utilities

        /// <summary>
        /// Enforces only the upper bound; positions below zero are left as they are.
        /// </summary>
        public void MarkerPositionTrimToBufferSize(Marker aMarker)
        {
            if (aMarker.At > BufferSize)
            {
                aMarker.At = BufferSize;
            }
        }

        public void MarkerMoveToLeftGuidePosition(Marker aMarker)
        {
            if (aMarker != null)
            {
                int newVal = LeftGuidePositionCalc(SoundDXManager.MarkerLeftGuidePosition);
                aMarker.At = newVal;
            }
        }

        public void MarkerMoveToRightGuidePosition(Marker aMarker)
        {
            if (aMarker != null)
            {
                int newVal = RightGuidePositionCalc(SoundDXManager.MarkerRightGuidePosition);
                aMarker.At = newVal;
            }

        }

        /// <summary>
        /// Moves only the first FADE_OUT marker in list order; any later fade-outs keep their
        /// positions, and with none nothing changes.
        /// </summary>
        public void FadeOutMoveToRightGuidePosition()
        {
            int newVal = RightGuidePositionCalc(SoundDXManager.MarkerRightGuidePosition);
            foreach (Marker aMarker in markers)
            {
                if (aMarker.MarkerType == Marker.FADE_OUT)
                {
                    aMarker.At = newVal;
                    break;
                }
            }
        }

        #endregion 

    } // end class


} // end namespace
