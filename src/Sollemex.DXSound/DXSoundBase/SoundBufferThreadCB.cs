/*
 * Holds the control flags for one sound's playback thread and passes volume, pan, force-stop and
 * mute changes on to its SoundBufferThread. Started, preloaded, completed, playing and
 * initializing are bits of one stateFlags word; paused, delay, stop and pause requests are plain
 * bools. The stop and pause setters read SoundDXManager's auto-fade settings. When fading applies,
 * they start a fade and mark the action pending instead of acting at once. StateGet folds all of
 * this into one STATE_ code. SndBuffThread and SoundItem must be set before most setters and the
 * forwarding getters are used.
 */
using System;

using Sollemex.DXSound;
using Sollemex.UtilsBase;

namespace Sollemex.DXSoundBase
{
    public class SoundBufferThreadCB
    {
        //
        // Public state constants
        //
        // Completed, stopped.
        public const int STATE_COMPLETED    = 0;        // Sound is stopped at completion.
        public const int STATE_PAUSED       = 1;        // Media is paused.
        public const int STATE_PLAYING      = 2;        // Sound is playing.
        public const int STATE_STARTED      = 3;        // PlayStart method has completed successfully. 
        public const int STATE_PRELOADED    = 4;        // PreLoad method has completed successfully. 
        public const int STATE_UNKNOWN      = 5;        // Default.
        public const int STATE_INDELAY      = 6;        // In delay after start requested but before start actually happens.
        public const int STATE_INIT         = 7;        // just created not initialized, transitional state

        #region Accessor Methods
        //===================
        // Accessor Methods
        //===================
        public SoundBufferThread SndBuffThread { get { return sndBuffThread; } set { sndBuffThread = value; } }
        public System.Threading.Thread ThreadObject { get { return threadObject; } set { threadObject = value; } }
        public SoundItem SoundItem { get { return soundItemObj; } set { soundItemObj = value; } }

        /// <summary>
        /// Setting true clears pause and delay first. Clearing pause goes through the IsPaused
        /// setter, which can start a fade-up when the sound was paused with auto fade on pause. The
        /// value is always written through to sndBuffThread, so it must not be null.
        /// </summary>
        public bool ForceStop { get { return forceStop; } 
            set 
            { 
                if (value) { IsPaused = false; IsInDelay = false; }
                forceStop = value; 
                sndBuffThread.ForceStop = forceStop; 
            } 
        }

        /// <summary>
        /// True once Volume reaches or passes the sound item's VolumeMax.
        /// </summary>
        public bool IsVolumeAtMaximum { get { if (Volume >= soundItemObj.VolumeMax) return true; return false; } }
        public bool AutoFadeBegin { get { return autoFadeBegin; } set { autoFadeBegin = value; } }
        /// <summary>
        /// Any mode other than AUTOFADE_NONE also raises autoFadeBegin; setting NONE leaves
        /// autoFadeBegin unchanged.
        /// </summary>
        public int AutoFadeMode { get { return autoFadeMode; } 
            set 
            { 
                if (value != SoundDXManager.AUTOFADE_NONE) autoFadeBegin = true;
                autoFadeMode = value; 
            } 
        }
        public bool KillIt { get { return killIt; } set { killIt = value; } }
        public bool IsInDelay { get { return isInDelay; } set { isInDelay = value; } }

        /// <summary>
        /// These five flags are bits of stateFlags, read with IsBitSet and written with
        /// BitFlagSetExclusive; paused and in-delay are separate fields.
        /// </summary>
        public bool IsInitializing { get { return SSUtils.IsBitSet(stateFlags, SSUtils.MASK_BIT[5]); } set { stateFlags = SSUtils.BitFlagSetExclusive(stateFlags, SSUtils.MASK_BIT[5], value); } }
        public bool IsStarted { get { return SSUtils.IsBitSet(stateFlags, SSUtils.MASK_BIT[0]); } set { stateFlags = SSUtils.BitFlagSetExclusive(stateFlags, SSUtils.MASK_BIT[0], value); } }   // PlayStart called
        public bool IsPreLoaded { get { return SSUtils.IsBitSet(stateFlags, SSUtils.MASK_BIT[1]); } set { stateFlags = SSUtils.BitFlagSetExclusive(stateFlags, SSUtils.MASK_BIT[1], value); } }   // PreLoad called
        public bool IsInvalid { get { return isInvalid; } set { isInvalid = value; } }

        public bool StopPending { get { return stopPending; } set { stopPending = value; } }

        /// <summary>
        /// Setting true with auto fade on stop starts a fade-down and marks the stop pending,
        /// leaving IsCompleted as it was. Without that setting, IsCompleted is set at once. Setting
        /// false only stores the value.
        /// </summary>
        public bool StopRequested { get { return stopRequested; }
            set
            {
                if (value == true)
                {
                    if (SoundDXManager.AutoFadeOutOnStop == true)
                    {
                        AutoFadeMode = SoundDXManager.AUTOFADE_DOWN;
                        stopPending = true;
                    }
                    else { IsCompleted = true; }
                    
                    // stopPending is already true here in the fading case, so the IsPaused setter
                    // skips its fade-up branch and the fade-down stays in force.
                    if (value == true) { IsPaused = false; IsInDelay = false; }
                }
                stopRequested = value;
            }
        }
        public bool PausePending { get { return pausePending; } set { pausePending = value; } }

        public bool IsPaused { get { return isPaused; }
            set
            {
                // With auto fade-out on pause, the sound fades out (mode 2) and the pause stays
                // pending until the fade ends; resuming fades it back in (mode 1), unless a stop
                // is pending with its own fade out.
                if ((value == true) && (SoundDXManager.AutoFadeOutOnPause == true))
                {
                    AutoFadeMode = SoundDXManager.AUTOFADE_DOWN;
                    pausePending = true;
                }
                else if ((value == false) && isPaused && !stopPending && (SoundDXManager.AutoFadeOutOnPause == true))
                {
                    AutoFadeMode = SoundDXManager.AUTOFADE_UP;
                    pausePending = false;
                }
                // Stored last because the resume branch above reads the old isPaused.
                isPaused = value;
            }
        }   // Pause to resume

        public bool IsCompleted { get { return SSUtils.IsBitSet(stateFlags, SSUtils.MASK_BIT[3]); } set { stateFlags = SSUtils.BitFlagSetExclusive(stateFlags, SSUtils.MASK_BIT[3], value); } }   // Completed

        /// <summary>
        /// Each true assignment calls MediaEndedListAddId with SoundItem.Id2, so SoundItem must be
        /// set; assigning false does not remove the id.
        /// </summary>
        public bool MediaEnded { get { return mediaEnded; } set { mediaEnded = value; if (value == true) SoundDXManager.MediaEndedListAddId(this.SoundItem.Id2); } }

        public bool IsPlaying { get { return SSUtils.IsBitSet(stateFlags, SSUtils.MASK_BIT[4]); } set { stateFlags = SSUtils.BitFlagSetExclusive(stateFlags, SSUtils.MASK_BIT[4], value); } }

        public TimeSpan PositionTimeSpan { get { return sndBuffThread.PositionTimeSpan; } }
        public TimeSpan NaturalDuration { get { return sndBuffThread.NaturalDuration; } }
        public int BufferSize { get { return sndBuffThread.BufferSize; } }

        public int OutputDevice { get { return outputDevice; } set { outputDevice = value; } }

        /// <summary>
        /// Values above VolumeMax are ignored rather than clamped: with VolumeMax 800, setting 900
        /// leaves the volume unchanged. No lower bound is checked here.
        /// </summary>
        public int Volume { get { return sndBuffThread.Volume; } set { if (value <= soundItemObj.VolumeMax) sndBuffThread.Volume = value; } }
        public int Pan { get { return sndBuffThread.Pan; } set { sndBuffThread.Pan = value; } }
        #endregion

        //=================
        // Private Fields
        //=================
        private SoundBufferThread sndBuffThread = null;
        private System.Threading.Thread threadObject = null;
        private SoundItem soundItemObj = null;
        private bool forceStop = false;
        private bool autoFadeBegin = false;
        private int autoFadeMode = 0;     // 0 none, 1 - in, 2 - out.
        private bool killIt = false;
        private bool isInDelay = false;

        /// <summary>
        /// Bits 0, 1, 3, 4 and 5 of SSUtils.MASK_BIT hold started, preloaded, completed, playing
        /// and initializing.
        /// </summary>
        private uint stateFlags = 0;                
        private bool isInvalid = false;

        private bool stopPending = false;
        private bool stopRequested = false;
        private bool pausePending = false;
        private bool isPaused = false;

        private bool mediaEnded = false;            // Don't clear this thru the lifetime of the object
        
        private int outputDevice = 0;

        //================================
        //=== SoundBufferThreadCB()    ===
        //================================
        public SoundBufferThreadCB()
        {
        }

        //#################################
        //### Final methods & functions ###
        //#################################
        #region Final Methods & Functions
        
        //============================
        //=== StateGet() =============
        //============================
        // Returns the state of this sound buffer thread.
        // If multiple flags are set, the order is:
        //  STATE_PAUSED, STATE_INDELAY, STATE_PLAYING, STATE_COMPLETED,
        //  STATE_STARTED, STATE_PRELOADED, STATE_INIT, else STATE_UNKNOWN
        public int StateGet()
        {
            // With no flags set, the result is STATE_UNKNOWN. A sound that is both paused and
            // playing reports STATE_PAUSED, since paused is checked first.
            int state = STATE_UNKNOWN;

            if (IsPaused) return STATE_PAUSED;
            if (IsInDelay) return STATE_INDELAY;
            if (IsPlaying) return STATE_PLAYING;
            if (IsCompleted) return STATE_COMPLETED;
            if (IsStarted) return STATE_STARTED;
            if (IsPreLoaded) return STATE_PRELOADED;
            if (IsInitializing) return STATE_INIT;
            
            return state;
        }

        //=======================
        //=== MuteChanged() =====
        //=======================
        public void MuteChanged()
        {
            // Only raises a flag on the buffer thread and does nothing when no thread is set.
            if (sndBuffThread != null)
            {
                sndBuffThread.MuteChangedFlag = true;
            }
        }

        //================================
        //=== VolumeBump() ===============
        //================================
        public void VolumeBump(Sollemex.Utils.Direction bumpDirection)
        {
            // The setting is added to Volume as is, then clamped. For example, with bump 50,
            // VolumeMax 1000 and volume 980, Up gives 1030, clamped to 1000; Down from 30 gives
            // -20, clamped to 0. The clamp keeps the result within range, so the Volume setter
            // accepts it.
            int bumpPercent = SoundDXManager.VolumeBumpInPercent;

            if (bumpDirection == Sollemex.Utils.Direction.Down) bumpPercent *= -1;
            int newVolume = Volume + bumpPercent;
            if (newVolume > soundItemObj.VolumeMax) newVolume = soundItemObj.VolumeMax;
            if (newVolume < 0) newVolume = 0;
            Volume = newVolume;
        }

        //=========================================
        //=== VolumeSetToDeviceValue() ============
        //=========================================
        public void VolumeSetToDeviceValue()
        {
            // Forwards to the buffer thread; does nothing when none is set.
            if (sndBuffThread != null)
            {
                sndBuffThread.VolumeSetToDeviceValue();
            }
        }       
        #endregion  // Final Methods & Functions
    }
}
