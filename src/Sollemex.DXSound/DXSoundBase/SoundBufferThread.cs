/*
 * Runs the playback of one sound item on a polling thread. StartSoundBufferThread wakes every
 * threadPulseInterval milliseconds, ends when the shared SoundBufferThreadCB reports KillIt or
 * IsCompleted, and otherwise acts on play or preload signals that Play() and PreLoad() set from
 * other threads. PlayBegin creates the buffer on demand and plays it one or more times, with
 * optional delays before and after each pass. Within each pass, a per-pulse loop applies seeks,
 * mute, marker fades, auto fades, volume and pan. Volume and pan setters only change fields, and
 * the change checks push a value to the buffer when it differs from prevVolume or prevPan.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using Sollemex.DXSound;
using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.WaveCruncher;

namespace Sollemex.DXSoundBase
{
  public class SoundBufferThread
  {
    /// <summary>
    /// Returned by FadeFindNextEnabled and held in currFadeIdx and nextFadeIdx when no enabled
    /// marker remains.
    /// </summary>
    internal const int NOT_FOUND = -1;

    const int NO_DELAY = 0;
    const int PRE_DELAY = 1;
    const int POST_DELAY = 2;
    /// <summary>
    /// The top of the volume scale. It is also the starting Volume and a factor in
    /// clockTicksPerSec.
    /// </summary>
    const int VOL_REAL_RANGE = 1000;

    /// <summary>
    /// The number of milliseconds slept per pulse in every loop here: the thread loop, the play
    /// loop, the pause wait and Delay.
    /// </summary>
    private static int threadPulseInterval = 100;

    // counter used as part of the buffer thread name and as buffer id
    static int mpBuffCtr = 0;

    private SoundBufferThreadCB sndBuffThdCB;

    private bool muteChangedFlag;
    private bool forceStop;

    private Range volumeRange = new Range(0, VOL_REAL_RANGE);
    /// <summary>
    /// Added to Volume on each pulse by FadeChangeCheck while fadeInEffect is set.
    /// </summary>
    private int fadeStep = 1;
    private int format;

    /// <summary>
    /// PositionChangeCheck seeks the buffer when this value differs from positionSetPrev. Both
    /// fields start at 0, so setting 0 first causes no seek.
    /// </summary>
    private int positionSet;
    private int positionSetPrev;
    private int currFadeIdx = NOT_FOUND;
    private int nextFadeIdx = NOT_FOUND;
    private bool fadeInEffect;
    private int pan;
    /// <summary>
    /// The value -1 makes the first PanChangeCheck push pan to the buffer. InitsForVolumeAndFades
    /// resets it on every pass.
    /// </summary>
    private int prevPan = -1;
    private int volume = VOL_REAL_RANGE;
    /// <summary>
    /// The value -1 makes the first VolumeChangeCheck push Volume to the buffer.
    /// InitsForVolumeAndFades resets it on every pass.
    /// </summary>
    private int prevVolume = -1;
    private int prePauseVolume;
    /// <summary>
    /// The playback position in milliseconds, refreshed on each pulse of the play loop. It is
    /// compared with marker At values and with endAt.
    /// </summary>
    private int positionReadFromBuffer;
    /// <summary>
    /// The signed volume change per pulse for the current fade marker. It is reset to 100 on each
    /// pass, then recalculated from the marker's Speed and negated for fade-outs.
    /// </summary>
    private int fadeStepAmt = 1;
    private int clockTicksPerSec = 20;
    private bool endAtApply;
    private bool startAtApply;
    private int initialStartAt;
    private int endAt;

    private Marker currMarker;
    private TimeSpan naturalDuration = new TimeSpan(0);
    private TimeSpan positionTimeSpan = new TimeSpan(0);

    private string name = "SoundBufferThread";
    private string soundFile = "";

    private bool fadesExist;
    private int fadeMarkerIdx;

    int aCtr;

    Thread threadObject;

    bool testFlagOn;

    int multiPlayCounter;

    /// <summary>
    /// Created as SecondaryBufferMP or SecondaryBufferNA depending on
    ///  the sound item's driver; PlayBegin() calls ISecondaryBuffer methods
    /// </summary>
    ISecondaryBuffer secondaryBuffer;

    SecondaryBufferMP secondaryBufferMP;
    SecondaryBufferNA secondaryBufferNA;

    SoundItem soundItem;

    int bufferSize;

    /// <summary>
    /// Set by Play and PreLoad on the caller's thread and read by the thread loop. PlayBegin clears
    /// the play signal, and a successful buffer creation clears the preload signal.
    /// </summary>
    bool playSignalRecieved;
    bool preloadSignalRecieved;

    int ctr;
    
    bool autoFadeIgnore;
    /// <summary>
    /// Limits auto-fade steps to one per expired interval when AutoFadeUsePulseFrequency is on. It
    /// is replaced with the configured frequency whenever an auto fade begins.
    /// </summary>
    TimeIntervalChecker autofadeBumpTimeChecker = new TimeIntervalChecker(200);

    /// <summary>
    /// Indexed by output device number. Indexes outside the list are skipped by both readers.
    /// </summary>
    public static List<DeviceAttrs> deviceAttrsList;

    #region PROPERTIES
    //--------------------------------------------------------
    // PROPERTIES
    internal SoundBufferThreadCB SndBuffCB
    {
      get { return sndBuffThdCB; }
      set { sndBuffThdCB = value; }
    }

    public bool MuteChangedFlag
    {
      get { return muteChangedFlag; }
      set { muteChangedFlag = value; }
    }

    public bool ForceStop
    {
      get { return forceStop; }
      set { forceStop = value; }
    }

    public int PositionSet
    {
      set { positionSet = value; }
    }

    public int Pan
    {
      get { return pan; }
      set { pan = value; }
    }

    /// <summary>
    /// Values above the item's VolumeMax are dropped and Volume keeps its old value: with VolumeMax
    /// 800, setting 900 changes nothing. There is no lower bound. Each accepted value is also
    /// recorded in SoundDXManager.VolumeLastSet.
    /// </summary>
    public int Volume
    {
      get { return volume; }
      set
      {
        if (value <= soundItem.VolumeMax)
        {
          volume = value;
          SoundDXManager.VolumeLastSet = volume;
        }
      }
    }

    internal Thread ThreadObject
    {
      get { return threadObject; }
      set { threadObject = value; }
    }

    internal SoundItem SoundItemObj
    {
      get { return soundItem; }
      set { soundItem = value; }
    }

    public TimeSpan NaturalDuration
    {
      get { return naturalDuration; }
    }

    public TimeSpan PositionTimeSpan
    {
      get { return positionTimeSpan; }
    }

    public int BufferSize
    {
      get { return bufferSize; }
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    public string SoundFile
    {
      get { return soundFile; }
      set { soundFile = value; }
    }

    #endregion PROPERTIES

    #region NEW_SOUND_BUFFER_THREAD
    //--------------------------------------------------------
    public SoundBufferThread(
      SoundBufferThreadCB SoundBufferThreadCBIn)

    {
      // Records whichever thread runs the constructor; ThreadObject can replace it.
      threadObject = Thread.CurrentThread;
      sndBuffThdCB = SoundBufferThreadCBIn;

      sndBuffThdCB.IsInitializing = true;

      soundItem = sndBuffThdCB.SoundItem;

      // Volume starts at 1000. For an item whose VolumeMax is 800 it drops to 800, which the
      // setter accepts because it equals the maximum.
      if (Volume > soundItem.VolumeMax)
      {
        Volume = soundItem.VolumeMax;
      }

      naturalDuration = soundItem.NaturalDuration;
      bufferSize = soundItem.BufferSize;

      // Works out to 1 / (100 / 1000) = 10, the number of pulses per second. Decimals keep 100 /
      // 1000 from being truncated to 0 by integer division, which would make the division fail.
      clockTicksPerSec = (int)
        (new decimal(1) / ((decimal)threadPulseInterval / (decimal)VOL_REAL_RANGE));

      // Shares mpBuffCtr with the buffer ids in GetNewSoundBufferMP, so names and ids come from
      // one rising sequence. Interlocked keeps concurrent increments distinct.
      name += Interlocked.Increment(ref mpBuffCtr).ToString();

      if (SoundDXManager.AutoFadeExcludePreempts && SoundItemObj.IsPreemptive)
        autoFadeIgnore = true;

      if (SoundItemObj.AutoFadeExclude)
        autoFadeIgnore = true;
    }
    #endregion NEW_SOUND_BUFFER_THREAD

    #region START_SOUND_BUFFER_THREAD
    /// <summary>
    /// The thread body. Each pulse runs KillCheck, then CompletedCheck, then any pending play or
    /// preload. The loop exits on the first pulse where either check reports true.
    /// </summary>
    internal void StartSoundBufferThread()
    {
      sndBuffThdCB.IsStarted = true;


      playSignalRecieved = false;
      preloadSignalRecieved = false;

      try
      {
        bool done = true;
        do
        {
          /*
           * Thread.Sleep method basically gives up the cpu and lets another
           * thread run.
           * 
           * Thread.Sleep Can Be Interrupted With Interrupt
          */

          Thread.Sleep(threadPulseInterval);

          // Here done means keep running. Once one check sets it false, the later checks and
          // signals on that pulse are skipped.
          if (done)
            done = !KillCheck();

          if (done)
            done = !CompletedCheck();

          if ((done) && playSignalRecieved)
          {
            // PlayBegin blocks for the whole playback and sets IsCompleted when it succeeds, so
            // CompletedCheck ends the loop on the next pulse.
            PlayBegin();
          }
          if ((done) && preloadSignalRecieved)
          {
            // This only creates the buffer. If creation fails, IsCompleted is set and the loop
            // ends on the next pulse.
            EnsureValidSoundBuffer();
          }

        } while (done);

        /* When SIGNALED TO DIE: 
         * Free up the audio buffer here (from within the thread) 
        */

        Dispose();

        sndBuffThdCB.IsCompleted = true;
        sndBuffThdCB.MediaEnded = true;
      }
      catch (ThreadAbortException)
      {
        Dispose();

        /* ThreadAbortException is thrown by
         * the System.Threading.Thread.Abort method.
         * After Abort is called, the run-time will throw
         * ThreadAbortException.
         * 
         * We can call Thread.ResetAbort
         * to cancel the abort.
        */
        Thread.ResetAbort();

        // The same flags as a normal exit, so observers see completion whether the thread ended by
        // signal or by abort.
        sndBuffThdCB.IsCompleted = true;
        sndBuffThdCB.MediaEnded = true;
      }
    }
    #endregion START_SOUND_BUFFER_THREAD

    #region PRELOAD_AND_FETCH_SOUND_BUFFER
    /// <summary>
    /// Builds an MP buffer for the Cruncher driver or when forced, and an NA buffer for NAudio. It
    /// returns false, with IsInvalid and IsCompleted set, when the file is missing or creation
    /// fails. On success it replaces the duration and size read from the item in the constructor
    /// with the buffer's values.
    /// </summary>
    private bool GetNewSoundBufferMP(bool forceMPBuffer)
    {
      bool fileExists = File.Exists(soundItem.SoundFile);

      // A missing file fails like a failed create, so the thread loop ends.
      if (!fileExists)
      {
        sndBuffThdCB.IsInvalid = true;
        sndBuffThdCB.IsCompleted = true;
        return fileExists;
      }

      int bufferId = Interlocked.Increment(ref mpBuffCtr);

      format = soundItem.Driver;

      if (format == (int)SoundDriver.Cruncher ||
        forceMPBuffer)
      {
        secondaryBufferMP = new SecondaryBufferMP(soundItem);
        secondaryBuffer = secondaryBufferMP;
        secondaryBuffer.ParentSoundBufferThread = this;
      }
      else if (format == (int)SoundDriver.NAudio)
      {
        NAMediaAttrs mediaAttrs = SoundDXManager.NAMediaAttrsFromSoundItemGet(soundItem);
        secondaryBufferNA = new SecondaryBufferNA(mediaAttrs);
        secondaryBuffer = secondaryBufferNA;
        secondaryBuffer.ParentSoundBufferThread = this;
      }

      secondaryBuffer.Id = bufferId;

      secondaryBuffer.OutputDevice = sndBuffThdCB.OutputDevice;

      bool retCode = secondaryBuffer.CreateAndInitializeSoundBuffer();

      if (retCode)
      {
        sndBuffThdCB.IsPreLoaded = true;

        preloadSignalRecieved = false;

        naturalDuration = secondaryBuffer.NaturalDuration;
        bufferSize = secondaryBuffer.BufferSize;

        // A stop requested before loading finished is applied as soon as the buffer exists.
        if (forceStop)
          secondaryBuffer.Stop();
      }
      else
      {
        sndBuffThdCB.IsInvalid = true;

        sndBuffThdCB.IsCompleted = true;
      }

      return retCode;

    }

    //-------------------------------------
    // Query a wave file for its NaturalDuration.
    //
    public TimeSpan GetOriginalNaturalDuration()
    {
      TimeSpan timeSpan = new TimeSpan(0);

      if (sndBuffThdCB.SoundItem.SoundFile != "")
      {
        GetNewSoundBufferMP(true);

        timeSpan = sndBuffThdCB.SoundItem.NaturalDuration;
      }
      return timeSpan;
    }

    // Ensures that a secondaryBuffer object exists, creating one if needed.
    // Returns if it succeeds or fails
    public bool EnsureValidSoundBuffer()
    {
      // An existing buffer, including one built by a preload, is reused and counts as success.
      bool returnCode = true;
      if (secondaryBuffer == null)
        returnCode = GetNewSoundBufferMP(false);

      return returnCode;
    }
    #endregion PRELOAD_AND_FETCH_SOUND_BUFFER

    #region DISPOSE
    /// <summary>
    /// Clears IsCompleted and drops the buffer. With no buffer it only resets the flag.
    /// </summary>
    public void Dispose()
    {
      if (secondaryBuffer != null)
        secondaryBuffer.Dispose();

      sndBuffThdCB.IsCompleted = false;

      secondaryBuffer = null;
    }
    #endregion DISPOSE

    private void SecondaryBufferSetVolume(int newVolume)
    {
      secondaryBuffer.Volume = newVolume;
    }

    private void SecondaryBufferSetPan(int newPan)
    {
      secondaryBuffer.Pan = newPan;
    }

    /// <summary>
    /// prevVolume is updated so that VolumeChangeCheck stays quiet until Volume changes. If the
    /// setter rejects newVolume, the current Volume is pushed instead.
    /// </summary>
    private void SetVolume(int newVolume)
    {
      Volume = newVolume;

      prevVolume = Volume;

      SecondaryBufferSetVolume(Volume);
    }

    private void SetPan(int newPan)
    {
      pan = newPan;

      prevPan = pan;

      SecondaryBufferSetPan(pan);
    }

    #region CHECKS

    #region KILL_CHECK
    /// <summary>
    /// Stops the buffer while KillIt is set and reports the flag. It runs on every pulse, so Stop
    /// can be called many times.
    /// </summary>
    bool KillCheck()
    {
      if (sndBuffThdCB.KillIt)
      {
        if (secondaryBuffer != null)
          secondaryBuffer.Stop();
      }
      return sndBuffThdCB.KillIt;
    }
    #endregion KILL_CHECK

    #region COMPLETED_CHECK
    bool CompletedCheck()
    {
      if (sndBuffThdCB.IsCompleted)
      {
        if (secondaryBuffer != null)
          secondaryBuffer.Stop();
      }

      return sndBuffThdCB.IsCompleted;
    }
    #endregion COMPLETED_CHECK

    #region AUTOFADE_CHECK
    /// <summary>
    /// Called last on each play pulse. In DOWN mode it steps Volume toward 0; in any other active
    /// mode it steps toward VolumeMax. At the limit it clamps and returns to AUTOFADE_NONE. Only
    /// the field changes here; VolumeChangeCheck pushes it on the next pulse. For example, volume
    /// 500 with a bump of 30 going down gives 470, 440, and so on, until a value at or below 0 is
    /// clamped to 0.
    /// </summary>
    void AutoFadeCheck()
    {
      // Excluded items skip fading entirely. Clearing the pending flags lets a waiting stop or
      // pause take effect on the next pulse.
      if (autoFadeIgnore)
      {
        sndBuffThdCB.AutoFadeMode = SoundDXManager.AUTOFADE_NONE;
        sndBuffThdCB.PausePending = false;
        sndBuffThdCB.StopPending = false;
        return;
      }

      ctr++;

      if (sndBuffThdCB.AutoFadeBegin)
      {
        sndBuffThdCB.AutoFadeBegin = false;

        // A new checker starts the first interval when the fade begins.
        if (SoundDXManager.AutoFadeUsePulseFrequency)
          autofadeBumpTimeChecker = new TimeIntervalChecker(
            SoundDXManager.AutoFadePulseFrequency);
      }

      if (sndBuffThdCB.AutoFadeMode != SoundDXManager.AUTOFADE_NONE)
      {
        if (SoundDXManager.AutoFadeUsePulseFrequency)
        {
          // Each expired interval allows one bump; on other pulses Volume is left unchanged.
          if (autofadeBumpTimeChecker.IsExpired)
            autofadeBumpTimeChecker.ResetFromLastExpireTime();
          else
            return;
        }

        int newVol = 0;

        int bumpPercent = SoundDXManager.AutoFadeVolumeBumpInPercent;

        // AUTO FADE OUT      
        if (sndBuffThdCB.AutoFadeMode == SoundDXManager.AUTOFADE_DOWN)
        {
          // The bump is added straight to Volume, in the same units as VolumeMax.
          bumpPercent *= -1;
          newVol = Volume + bumpPercent;

          if (newVol <= 0)
          {
            newVol = 0;

            // Clearing PausePending lets the play loop pause on a later pulse. The cleared
            // StopPending does the same for a requested stop.
            sndBuffThdCB.AutoFadeMode = SoundDXManager.AUTOFADE_NONE;
            sndBuffThdCB.PausePending = false;

            if (sndBuffThdCB.StopPending)
            {
              sndBuffThdCB.StopPending = false;
            }
          }
        }

        // AUTO FADE IN
        else
        {
          newVol = Volume + bumpPercent;

          if (newVol >= soundItem.VolumeMax)
          {
            newVol = soundItem.VolumeMax;

            sndBuffThdCB.AutoFadeMode = SoundDXManager.AUTOFADE_NONE;
          }
        }

        Volume = newVol;
      }
    }
    #endregion AUTOFADE_CHECK

    #region MUTE_CHECK
    /// <summary>
    /// A mute change flagged while no buffer exists stays pending until one does.
    /// </summary>
    void MuteCheck()
    {
      if (muteChangedFlag && secondaryBuffer != null)
      {
        secondaryBuffer.MuteChanged();

        muteChangedFlag = false;
      }
    }
    #endregion MUTE_CHECK

    #region PAUSE_CHECK
    /// <summary>
    /// While IsPaused is set, this blocks and polls on each pulse. It reports whether it blocked.
    /// </summary>
    bool PauseCheck()
    {
      bool returnValue = false;

      if (sndBuffThdCB.IsPaused)
      {
        returnValue = true;

        bool waitForStartSignal = true;
        do
        {
          Thread.Sleep(threadPulseInterval);

          if (!sndBuffThdCB.IsPaused)
            waitForStartSignal = false;

        } while (waitForStartSignal);
      }
      return returnValue;
    }
    #endregion PAUSE_CHECK
    #endregion CHECKS

    #region DELAY
    /// <summary>
    /// DELAY
    /// </summary>
    /// <param name="delayInMillisec"></param>
    private void Delay(
      int delayInMillisec)
    {
      // Waits delayInMillisec, pushing the end out by any time spent paused and ending early on
      // completion or kill. A 2000 ms delay with a 500 ms pause ends about 2500 ms after it
      // starts.
      DateTime testDateTimePauseBegin = DateTime.Now;
      TimeSpan timeSpanInPause;

      DateTime desiredDateTime;
      DateTime currentDateTime = DateTime.Now;

      DateTime testDateTimeRunEnd = DateTime.Now;

      TimeSpan delayTimeSpan = new TimeSpan(delayInMillisec * TimeSpanMod.OneMilliSecInSystemTicks);

      desiredDateTime = currentDateTime + delayTimeSpan;

      // SET FLAG: IN DELAY
      sndBuffThdCB.IsInDelay = true;

      // RUN MAIN DELAY LOOP
      bool scheduleDelayTimeUpDone = true;
      do
      {
        // CAPTURE DATE TIME FOR THE START OF THIS LOOP
        testDateTimePauseBegin = DateTime.Now;

        // Time blocked inside PauseCheck is measured and added to the target, so pauses do not use
        // up the delay.
        if (PauseCheck())
        {
          // timeInPause
          timeSpanInPause = DateTime.Now - testDateTimePauseBegin;

          // update our desiredDateTime with extend amount of pause time
          desiredDateTime += timeSpanInPause;
        }

        Thread.Sleep(threadPulseInterval);

        if (CompletedCheck())
        {
          scheduleDelayTimeUpDone = false;
        }

        if (KillCheck())
        {
          scheduleDelayTimeUpDone = false;
        }

        // CAPTURE DATE TIME FOR LOOP END
        testDateTimeRunEnd = DateTime.Now;

        // CRUCIAL! Lets our while loop know when to end, basically
        //  after  the number of expexted millisec are up
        currentDateTime = testDateTimeRunEnd;
        // Checked once per pulse, so the wait ends on the first pulse after the target time.
        if (currentDateTime >= desiredDateTime)
          scheduleDelayTimeUpDone = false;
      } while (scheduleDelayTimeUpDone);

      // CLEAR FLAG: IN DELAY
      sndBuffThdCB.IsInDelay = false;
    }

    #endregion DELAY

    /// <summary>
    /// Recursively looks for the first marker after searchStartIdx whose Apply is set. Start at -1
    /// to include index 0. With markers [disabled, enabled], starting from -1 gives 1. Running past
    /// the end gives NOT_FOUND.
    /// </summary>
    int FadeFindNextEnabled(int searchStartIdx)
    {
      int foundFadeIdx = NOT_FOUND;
      int testIdx = searchStartIdx + 1;

      if (testIdx < soundItem.Markers.Count)
      {
        Marker testFadeMarker = soundItem.Markers[testIdx];

        if (testFadeMarker.Apply)
        {
          foundFadeIdx = testIdx;
        }
        else
        {
          foundFadeIdx = FadeFindNextEnabled(testIdx);
        }
      }
      return foundFadeIdx;
    }

    /// <summary>
    /// Once playback passes the next marker's At, that marker becomes current even if the current
    /// fade has not reached its target.
    /// </summary>
    private void FadeCheckTimeForNext()
    {
      if (fadesExist && nextFadeIdx != NOT_FOUND)
      {
        Marker fm = soundItem.Markers[nextFadeIdx];

        if (this.positionReadFromBuffer >= fm.At)
        {
          currFadeIdx = nextFadeIdx;
          FadeSetForNewCurrent(currFadeIdx);
        }
      }
    }

    /// <summary>
    /// From the current marker's At onward, adds fadeStepAmt on each pulse. When a fade-in passes
    /// the marker volume or VolumeMax, or a fade-out drops below the marker volume, Volume snaps to
    /// the marker volume and the next enabled marker takes over. Volume 900 with a step of -100
    /// toward 650 gives 800, 700, then 650.
    /// </summary>
    private void FadeCheckBump()
    {
      int newVolume = 0;
      bool zeroOrMaxHere = false;

      if (fadesExist)
      {
        if (this.positionReadFromBuffer >= this.currMarker.At)
        {
          newVolume = Volume + fadeStepAmt;
          if (currMarker.MarkerType == Marker.FADE_IN &&
                (newVolume > currMarker.Volume || newVolume > soundItem.VolumeMax))
          {
            zeroOrMaxHere = true;
          }

          if (newVolume < currMarker.Volume && currMarker.MarkerType == Marker.FADE_OUT)
          {
            zeroOrMaxHere = true;
          }

          if (zeroOrMaxHere)
          {
            Volume = currMarker.Volume;
            secondaryBuffer.MuteRestoreVolume = Volume;

            currFadeIdx = FadeFindNextEnabled(currFadeIdx);
            FadeSetForNewCurrent(currFadeIdx);
          }
          else
          {
            Volume = newVolume;
            secondaryBuffer.MuteRestoreVolume = Volume;
          }
        }
      }
    }

    /// <summary>
    /// Runs at the start of every pass. The volume source applies only on the first pass or with
    /// RestoreVolumeOnReplay, so other passes keep the volume the previous pass ended at. Pan and
    /// fade state are always reset.
    /// </summary>
    private void InitsForVolumeAndFades(int loopNumber)
    {
      #region VOLUME_SOURCE
      if (loopNumber == 0 || soundItem.RestoreVolumeOnReplay)
      {

        if (SoundDXManager.ApplyVolumeFromDevice)
        {
          int soundDevice = this.sndBuffThdCB.OutputDevice;

          // A device number outside deviceAttrsList leaves the volume unchanged, as in
          // VolumeSetToDeviceValue.
          if (soundDevice >= 0 && soundDevice < deviceAttrsList.Count)
          {
            DeviceAttrs deviceAttrs = deviceAttrsList[soundDevice];
            Volume = deviceAttrs.Volume;
          }
        }
        else
        {
          if (SoundDXManager.ApplyVolumeAsMasterControl)
            Volume = SoundDXManager.VolumeMaster;
          else
            Volume = soundItem.Volume;

          secondaryBuffer.MuteRestoreVolume = Volume;
        }
      }
      #endregion VOLUME_SOURCE

      if (SoundDXManager.ApplyPanAsMasterControl)
        pan = SoundDXManager.PanMaster;
      else
        pan = soundItem.Pan;

      // Forces the next change checks to push volume and pan to the buffer even if the values did
      // not change.
      this.prevVolume = -1;
      this.prevPan = -1;

      currMarker = null;

      // A default step that applies until a marker's own step is calculated.
      this.fadeStepAmt = 100;

      fadesExist = false;
      fadeMarkerIdx = 0;

      currFadeIdx = NOT_FOUND;
      nextFadeIdx = NOT_FOUND;

      // The first enabled marker becomes current, and FadeSetForNewCurrent looks up the one after
      // it.
      if (SoundDXManager.ApplyFadeEffects && soundItem.Markers.Count > 0)
      {
        currFadeIdx = FadeFindNextEnabled(-1);

        FadeSetForNewCurrent(currFadeIdx);
      }
    }


    /// <summary>
    /// NOT_FOUND turns marker fading off, so FadeCheckBump and FadeCheckTimeForNext do nothing.
    /// </summary>
    private void FadeSetForNewCurrent(int newFadeIdx)
    {
      if (newFadeIdx != NOT_FOUND)
      {
        fadesExist = true;
        currMarker = soundItem.Markers[newFadeIdx];

        CalcCurrStepAmountAndRange();

        nextFadeIdx = FadeFindNextEnabled(newFadeIdx);
      }
      else
      {
        fadesExist = false;
        currMarker = null;
      }
    }



    /// <summary>
    /// A start or end marker applies only when both the item's marker and the global setting allow
    /// it. Otherwise playback starts at 0 and endAtApply stays false, so EndAtReachedCheck never
    /// stops early.
    /// </summary>
    private void InitializeForBeginPlay()
    {
      if (
        soundItem.MarkerStart.Apply &&
        SoundDXManager.ApplyStartAndEndMarkers)
      {
        this.initialStartAt = soundItem.MarkerStart.At;
        this.startAtApply = true;
      }
      else
      {
        this.initialStartAt = 0;
        this.startAtApply = false;
      }

      if (
        soundItem.MarkerEnd.Apply &&
        SoundDXManager.ApplyStartAndEndMarkers)
      {
        this.endAt = soundItem.MarkerEnd.At;
        this.endAtApply = true;
      }
      else
      {
        this.endAt = soundItem.BufferSize;
        this.endAtApply = false;
      }
    }


    /// <summary>
    /// Returns without playing once a kill is signalled. With VolumePopAdjust, the buffer starts at
    /// volume 0 and SetVolume then restores Volume and updates prevVolume.
    /// </summary>
    private void SecondaryBufferPlay()
    {
      if (KillCheck())
      {
        return;
      }

      if (SoundDXManager.VolumePopAdjust)
      {
        SecondaryBufferSetVolume(0);
      }

      sndBuffThdCB.IsPlaying = true;

      secondaryBuffer.Play();

      if (SoundDXManager.VolumePopAdjust)
      {
        SetVolume(Volume);
      }
    }

    /// <summary>
    /// Runs the whole playback on the buffer thread and returns only when it ends. On success it
    /// always leaves IsCompleted set. It returns false only when the buffer cannot be created.
    /// </summary>
    bool PlayBegin()
    {
      playSignalRecieved = false;

      int delayTime = 0;

      bool returnCode = EnsureValidSoundBuffer();

      if (returnCode)
      {
        InitializeForBeginPlay();

        // LOOP MULTIPLAY 1 TIME WHEN NO MULTIPLAYS
        multiPlayCounter = 1;

        // Sets the number of passes: 1 by default, PlayMultipler for multi-play, and int.MaxValue
        // when looping, which repeats until stopped. A PlayMultipler of 0 gives 1.
        if (soundItem.IsMultiPlay)
          multiPlayCounter = soundItem.PlayMultipler;

        if (soundItem.Looping)
          multiPlayCounter = int.MaxValue;

        if (multiPlayCounter < 1)
          multiPlayCounter = 1;

        for (int i = 0; i < multiPlayCounter; i++)
        {
          if (sndBuffThdCB.IsCompleted)
            break;

          InitsForVolumeAndFades(i);

          // PRE_DELAY BEGIN  -------------------------------
          if (soundItem.UsePreDelay)
          {
            delayTime = soundItem.PreDelay;

            Delay(delayTime);
          }
          // PRE_DELAY END    -------------------------------

          // PLAY BEGIN     -------------------------------
          if (!sndBuffThdCB.IsCompleted)
          {
            if (i == 0)
            {
              secondaryBuffer.Position = initialStartAt;
              SecondaryBufferPlay();
            }

            // Later passes reopen the buffer before seeking back to initialStartAt.
            if (i > 0)
            {
              secondaryBuffer.ReOpenSoundBuffer();
              secondaryBuffer.Position = initialStartAt;
              SecondaryBufferPlay();
            }
          }
          // PLAY_END       -------------------------------

          // MAIN LOOP      ---------------------------------
          if (!sndBuffThdCB.IsCompleted)
          {
            bool mainLoopCondition = true;
            do
            {
              Thread.Sleep(threadPulseInterval);

              // Refreshes the buffer's IsCompleted flag, which is read next.
              secondaryBuffer.CheckCompletion();

              // IsCompleted becomes true once the buffer has played to its end
              if (secondaryBuffer.IsCompleted)
              {
                mainLoopCondition = false;
              }

              if (mainLoopCondition)
              {
                mainLoopCondition = EndAtReachedCheck();
              }

              // Updated even on the pulse that ends the pass, so the position reflects where
              // playback stopped.
              positionTimeSpan = secondaryBuffer.PositionTimeSpan;
              positionReadFromBuffer = (int)positionTimeSpan.TotalMilliseconds;

              // Setting the counter to 0 stops any further passes. While StopPending is set,
              // playback continues until AutoFadeCheck clears it when the volume reaches 0, and
              // the stop then completes on a later pulse.
              if ((mainLoopCondition) && sndBuffThdCB.StopRequested)
              {
                multiPlayCounter = 0;

                if (!sndBuffThdCB.StopPending)
                {
                  mainLoopCondition = false;
                  sndBuffThdCB.IsCompleted = true;

                  CompletedCheck();
                }
              }

              // The pause is held off while PausePending is set, until the auto fade-down clears
              // that flag. After PauseCheck returns, playback resumes unless the sound completed
              // during the pause.
              if ((mainLoopCondition) && sndBuffThdCB.IsPaused && !sndBuffThdCB.PausePending)
              {
                if (SoundDXManager.VolumePopAdjust)
                {
                  SecondaryBufferSetVolume(0);
                }

                secondaryBuffer.Pause();

                PauseCheck();

                if (!sndBuffThdCB.IsCompleted)
                  SecondaryBufferPlay();
              }

              if ((mainLoopCondition) && (KillCheck()))
              {
                mainLoopCondition = false;
              }

              if ((mainLoopCondition) && (CompletedCheck()))
              {
                mainLoopCondition = false;
              }


              // Order matters here. FadeCheckTimeForNext runs before FadeCheckBump so a newly
              // reached marker steps on the same pulse, and the fade changes come before
              // VolumeChangeCheck so they are pushed on the same pulse.
              if (mainLoopCondition)
              {
                PositionChangeCheck();

                MuteCheck();
                FadeCheckTimeForNext();
                FadeCheckBump();
                VolumeChangeCheck();
                PanChangeCheck();
                AutoFadeCheck();
              }

            } while (mainLoopCondition);
          }
          // MAIN LOOP END    -----------------------------

          // POST_DELAY BEGIN --------------------------------
          if (soundItem.UsePostDelay && !sndBuffThdCB.IsCompleted)
          {
            delayTime = soundItem.PostDelay;
            Delay(delayTime);
          }
          // POST_DELAY END   --------------------------------
        }

        // Set after all passes, so the thread loop ends on its next pulse.
        sndBuffThdCB.IsCompleted = true;
      }
      return returnCode;
    }

    /// <summary>
    /// Returns true to keep playing. It stops the buffer and returns false once an applied end
    /// marker is reached.
    /// </summary>
    private bool EndAtReachedCheck()
    {
      bool completeCondtValue = true;

      if (endAtApply)
      {
        if (positionReadFromBuffer >= endAt)
        {
          secondaryBuffer.Stop();
          completeCondtValue = false;
        }
      }

      return completeCondtValue;
    }

    private void PanChangeCheck()
    {
      if (prevPan != pan)
      {
        SetPan(pan);
      }
    }

    /// <summary>
    /// A value written through PositionSet causes one seek. Writing the same value again does not
    /// seek again.
    /// </summary>
    private void PositionChangeCheck()
    {
      if (positionSet != positionSetPrev)
      {
        secondaryBuffer.Position = positionSet;
        positionSetPrev = positionSet;
      }
    }

    private void VolumeChangeCheck()
    {
      // Runs first so that its step is pushed in the same check.
      FadeChangeCheck();
      if (prevVolume != Volume)
      {
        SetVolume(Volume);
      }
    }

    /// <summary>
    /// The setter ignores any sum above VolumeMax, so the volume stops growing there.
    /// </summary>
    private void FadeChangeCheck()
    {
      if (fadeInEffect)
      {
        Volume += fadeStep;
      }
    }

    /// <summary>
    /// Called from another thread. It fills in a missing natural duration, then raises the play
    /// signal only if the thread has started or the buffer is preloaded. Otherwise the call has no
    /// effect on playback.
    /// </summary>
    public void Play()
    {
      if (sndBuffThdCB.SoundItem.NaturalDuration == SoundDXManager.ZeroTimeSpan)
        SoundDXManager.InitSoundFileNaturalDuration(sndBuffThdCB.SoundItem);

      if (sndBuffThdCB.IsStarted || sndBuffThdCB.IsPreLoaded)
        playSignalRecieved = true;
    }

    public void PreLoad()
    {
      if (sndBuffThdCB.IsStarted)
      {
        preloadSignalRecieved = true;
      }
    }

    /// <summary>
    /// The step for one pass over the 0–1000 range, based on 10 pulses per second and the marker's
    /// Speed, comes from SSUtils. Fade-outs use the negated step.
    /// </summary>
    private void CalcCurrStepAmountAndRange()
    {
      int rate = currMarker.Speed;
      fadeStepAmt = SSUtils.CalcStepForOneSecRangeTraversal(clockTicksPerSec,
                                                            VOL_REAL_RANGE, rate);

      if (currMarker.MarkerType == Marker.FADE_OUT)
      {
        fadeStepAmt *= -1;
        volumeRange = new Range(VOL_REAL_RANGE, currMarker.Volume);
      }
      else
      {
        volumeRange = new Range(0, currMarker.Volume);
      }
    }

    /// <summary>
    /// Needs a created buffer, because the device number is read from it. A device outside
    /// deviceAttrsList leaves Volume unchanged, and the new value reaches the buffer on the next
    /// VolumeChangeCheck.
    /// </summary>
    public void VolumeSetToDeviceValue()
    {
      int soundDevice;
      soundDevice = this.secondaryBuffer.OutputDevice;

      if (soundDevice >= 0 && soundDevice < deviceAttrsList.Count)
      {
        DeviceAttrs deviceAttrs = deviceAttrsList[soundDevice];
        Volume = deviceAttrs.Volume;
      }
    }
  } // END: CLASS SoundBufferThread
}
