/*
 * Plays a SoundList's items one after another, with a single-item mode, looping, whole-list
 * repeats and an optional delay at the end of the list. Play resets the run state, starts the
 * chosen item through PlayInternal and then starts a poll timer. PlayInternal creates a sound
 * buffer for each output device that starts and keeps them in playingSndBuffs. Each timer tick
 * reads the first buffer's state; when the item has completed, the tick plays the range counter's
 * next index, or at lastSoundItemIdx hands over to PlaylistEndProcessing, which delays, loops,
 * repeats or stops the run. Pause, Resume, position, mute and volume calls act on the buffers in
 * playingSndBuffs, while playerState, read and written by both these calls and the tick, records
 * where the run stands.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sollemex.DXSoundBase;
using Sollemex.UtilsBase;
using Sollemex.Utils;
using Sollemex.WaveCruncher;

namespace Sollemex.DXSound
{
    /// <summary>
    /// Summary description for DXPlayerPlugin.
    /// </summary>
    public class PlayerPlugin
    {
        //methods/fields to be merged in as plugin

        #region valueholders / variables / fields

        private RangeCounter currPlayIdxRangeCtr = new RangeCounter();
        private bool isSingleItemPlayMode;  // if true, user wants to play the Selected track, but only once, do not auto advance.
        /// <summary>
        /// Index whose completion ends one pass through the list; the tick compares the range
        /// counter's value with it. It is -1 until a sound list is set or Play runs.
        /// </summary>
        private int lastSoundItemIdx = -1;
        /// <summary>
        /// Passes still to play; InitForSoundListChange and PlayBeginInits reset it to
        /// playlistRepeatNumber, and PlaylistEndProcessing decrements it once per pass.
        /// </summary>
        private int repeatsLeft;
        /// <summary>
        /// Set true whenever playback moves on to another item by itself; nothing here sets it back
        /// to false, so a caller clears it through the property after noticing the change.
        /// </summary>
        private bool autoPlayIndexChanged;
        private bool isSoundListEmpty = true;
        /// <summary>
        /// True once the end-of-list delay has expired, so the next PlaylistEndProcessing call
        /// skips the delay and goes on to loop, repeat or stop.
        /// </summary>
        private bool postDelayWasProcessed = false;
        /// <summary>
        /// Set by ForceStop and cleared by PlayBeginInits; the next tick that sees it true stops
        /// the poll timer.
        /// </summary>
        private bool isStopped;
        /// <summary>
        /// Length in milliseconds of the item most recently started, taken from its
        /// NaturalDuration.
        /// </summary>
        private int currentPlayingLenght;

        /// <summary>
        /// Set true when a run finishes with no loop or repeat left; PlayBeginInits clears it.
        /// </summary>
        private bool playlistRunEnded = false;
        /// <summary>
        /// The 1000 ms given here is replaced by playlistDelayMillisec each time an end-of-list
        /// delay begins.
        /// </summary>
        private TimeIntervalChecker delayTimeChecker = new TimeIntervalChecker(1000);

        /// <summary>
        /// Timer interval in milliseconds; it is copied to the timer only when the constructor sets
        /// the timer up.
        /// </summary>
        private int playerPulseInterval = 50;
        private int playerState = STATE_UNKNOWN;
        private bool playlistLoop = false;
        private int playlistRepeatNumber = 1;
        /// <summary>
        /// When true, the run waits playlistDelayMillisec after the last item of each pass before
        /// looping, repeating or stopping.
        /// </summary>
        private bool playlistApplyDelay = false;
        private int playlistDelayMillisec = 1000;
        private SoundBufferThreadCB currSndBufferThrdCB;

        private System.Timers.Timer timerPlayerPoller = new System.Timers.Timer();
        /// <summary>
        /// Buffers started for the current item, one for each device of its output group that
        /// started; emptied whenever a new item starts or playback is stopped.
        /// </summary>
        private List<SoundBufferThreadCB> playingSndBuffs = new List<SoundBufferThreadCB>();
        private SoundList currSoundList = new SoundList();
        private bool logAllPlayActivity;
        private string playLogFileName = "";                 // i.e C:\Temp\Play_test_Log_2009-09-11_09_48_18.txt
        /// <summary>
        /// Last position read by BufferPositionMark, in milliseconds; bufferPositionText holds the
        /// same position formatted.
        /// </summary>
        private int bufferPosition;
        private string bufferPositionText = "";

        #endregion

        /// <summary>
        /// Values for playerState. Within this class playerState takes STATE_UNKNOWN, STATE_READY,
        /// STATE_PLAYING, STATE_PAUSED, STATE_INDELAY and STATE_COMPLETED, and the tick also
        /// compares a buffer's StateGet result with STATE_COMPLETED.
        /// </summary>
        public static int STATE_COMPLETED = 0;
        public static int STATE_PAUSED = 1;
        public static int STATE_PLAYING = 2;
        public static int STATE_STARTED = 3;
        public static int STATE_PRELOADED = 4;
        public static int STATE_UNKNOWN = 5;
        public static int STATE_INDELAY = 6;
        public static int STATE_INIT = 7;
        public static int STATE_READY = 8;

        /// <summary>
        /// Creating the plugin only sets up the poll timer; nothing plays until Play starts it. The
        /// timer raises Elapsed on a thread-pool thread, so the tick logic runs apart from the
        /// caller's thread; the tick and the controls that touch the playing buffers are
        /// synchronized on this object.
        /// </summary>
        public PlayerPlugin()
        {
            // Attaches the tick handler once and uses the default 50 ms pulse; the timer does not
            // run until Play starts it.
            ReInitPollerTimer();
        }

        #region properties

        public bool IsSingleItemPlayMode
        {
            get { return isSingleItemPlayMode; }
            set
            {
                // Setting true changes nothing until Play, which then narrows the range counter to
                // the requested item.
                isSingleItemPlayMode = value;
                if (!isSingleItemPlayMode)
                {
                    // leaving single play mode restores the index range to the whole sound list.
                    InitForSoundListChange();
                }
            }
        }

        public bool AutoPlayIndexChanged
        {
            get { return autoPlayIndexChanged; }
            set { autoPlayIndexChanged = value; }
        }

        /// <summary>
        /// Since this may be called before the sound starts ( say moving to another play list item )
        /// then the natural dur would still reference the current one, so this is set when called to 
        /// play.
        /// </summary>
        public int CurrentPlayingLenght
        {
            get { return currentPlayingLenght; }
            set { currentPlayingLenght = value; }
        }

        public int CurrentPlayingIndex
        {
            get { return this.currPlayIdxRangeCtr.Value; }
            // Setting the index moves the range counter directly, and the tick advances from that
            // value at the next completion.
            set { this.currPlayIdxRangeCtr.Value = value; }
        }

        public bool PlaylistRunEnded
        {
            get { return this.playlistRunEnded; }
            set { playlistRunEnded = value; }
        }

        public bool IsSoundListEmpty
        {
            get { return isSoundListEmpty; }
            set { isSoundListEmpty = value; }
        }

        public bool IsPlayerInUse
        {
            get { return this.PlayerInUse(); }
        }

        public int PlayerPulseInterval
        {
            get { return playerPulseInterval; }
            set { playerPulseInterval = value; }
        }

        public int PlayerState
        {
            get { return playerState; }
            set { playerState = value; }
        }

        public bool PlaylistLoop
        {
            get { return playlistLoop; }
            set { playlistLoop = value; }
        }

        public int PlaylistRepeatNumber
        {
            get { return playlistRepeatNumber; }
            set { playlistRepeatNumber = value; }
        }

        public bool PlaylistApplyDelay
        {
            get { return playlistApplyDelay; }
            set { playlistApplyDelay = value; }
        }

        public int PlaylistDelayMillisec
        {
            get { return playlistDelayMillisec; }
            set { playlistDelayMillisec = value; }
        }

        public SoundBufferThreadCB CurrSndBufferThrdCB
        {
            get { return currSndBufferThrdCB; }
            set { currSndBufferThrdCB = value; }
        }

        public SoundList CurrSoundList
        {
            get { return currSoundList; }
            set
            {
                currSoundList = value;
                // Replacing the list resets the index range, the last index, the empty flag and
                // the repeat count, and marks the player ready when the list has items.
                InitForSoundListChange();
            }
        }

        public bool LogAllPlayActivity
        {
            get { return logAllPlayActivity; }
            set { logAllPlayActivity = value; }
        }

        public string PlayLogFileName
        {
            get { return playLogFileName; }
            set { playLogFileName = value; }
        }

        public int BufferPosition
        {
            get { return bufferPosition; }
            set { bufferPosition = value; }
        }

        public string BufferPositionText
        {
            get { return bufferPositionText; }
            set { bufferPositionText = value; }
        }

        #endregion

        #region public

        // Main constants and private variables

        private const int NOT_FOUND = -1;

        /// <summary>
        /// Narrows the range counter to itemIndexToPlay alone and makes that index the last one as
        /// well. The first completion the tick sees therefore goes straight to
        /// PlaylistEndProcessing, and with the default options (no delay, no loop, one repeat) the
        /// run ends after that one item.
        /// </summary>
        private void SingleItemPlayModeInit(int itemIndexToPlay)
        {
            //
            // This is for when user wants to simply play one item. After that play is stopped.
            // In either case the Playlist object remains the same.
            //
            if (isSingleItemPlayMode)
            {
                // recreate but with same exiting sound list to reset counter being as list has just 1 item in it
                this.currPlayIdxRangeCtr = new RangeCounter(itemIndexToPlay, itemIndexToPlay);
                currPlayIdxRangeCtr.Value = itemIndexToPlay;
                lastSoundItemIdx = itemIndexToPlay;
            }
        }

        /// <summary>
        /// Example: 4 items give the range 0..3, lastSoundItemIdx 3, isSoundListEmpty false and
        /// STATE_READY. An empty list gives the range 0..-1 and lastSoundItemIdx -1, and leaves
        /// playerState unchanged.
        /// </summary>
        private void InitForSoundListChange()
        {
            int count = currSoundList.soundItems.Count;
            this.currPlayIdxRangeCtr = new RangeCounter(0, count - 1);
            lastSoundItemIdx = count - 1;

            if (count == 0)
            {
                isSoundListEmpty = true;
            }
            else
            {
                isSoundListEmpty = false;
            }

            repeatsLeft = playlistRepeatNumber;

            if (count > 0)
            {
                playerState = STATE_READY;
            }
        }

        private SoundItem SoundItemGet(int aSoundItemIndex)
        {
            SoundItem currItem = null;
            if (CurrSoundList != null && CurrSoundList.soundItems.Count > 0)
            {
                currItem = CurrSoundList.soundItems[aSoundItemIndex];
            }
            return currItem;
        }

        /// <summary>
        /// Must run before the timer starts: an isStopped left over from an earlier ForceStop would
        /// make the first tick stop the timer again.
        /// </summary>
        private void PlayBeginInits()
        {
            repeatsLeft = playlistRepeatNumber;
            playlistRunEnded = false;
            postDelayWasProcessed = false;
            isStopped = false;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Play(int soundItemIndex)
        {
            if (isSoundListEmpty)
            {
                return;
            }

            if (isSingleItemPlayMode)
            {
                SingleItemPlayModeInit(soundItemIndex);
            }
            else
            {
                // In list mode a pass ends at the item just before the starting one. Example: with
                // 5 items, Play(3) sets lastSoundItemIdx to 2, and the tick keeps advancing until
                // the counter's value is 2; Play(0) gives -1, which is replaced by the counter's
                // MaxValue.
                lastSoundItemIdx = soundItemIndex - 1;
                if (lastSoundItemIdx < 0)
                {
                    // starting at the first item, so the run ends at the last one.
                    lastSoundItemIdx = this.currPlayIdxRangeCtr.MaxValue;
                }
                currPlayIdxRangeCtr.Value = soundItemIndex;
            }

            PlayBeginInits();

            PlayInternal(soundItemIndex);

            timerPlayerPoller.Start();
        }

        //
        // internal play
        //
        private void PlayInternal(int soundItemIndex)
        {
            string resultMsg;
            SoundItem si;

            // Cancelling first leaves only the new item's buffers in playingSndBuffs. It also sets
            // STATE_COMPLETED, which each early return below leaves in place, and the tick acts
            // only in the delay and playing states.
            CancelAllSounds();

            si = SoundItemGetFromSoundList(soundItemIndex);
            if (si == null)
            {
                return;
            }

            // verify full path/filename
            if (si.ItemType != SoundItem.TYPE_SOUNDITEM)
            {
                return;
            }

            if (si.SoundFile == "")
            {
                return;
            }

            bool fileExists = SSUtils.FileExists(si.SoundFile, true);
            if (!fileExists)
            {
                return;
            }

            resultMsg = "";
            SoundBufferThreadCB sndBuffThrdCB = null;

            // An output group is used only when the item asks for one and its driver is not the
            // Cruncher; otherwise one buffer is made with device index 0, which
            // SoundBufferThreadCreate may replace according to the driver.
            int ogIdx = si.OutputGroupIndex;
            if ((si.UseOutputGroup) && (si.Driver != (int)SoundDriver.Cruncher))
            {
                // When the check gives NOT_FOUND, the default group is used only if substitution
                // is enabled and the default group is valid; otherwise the item gets no buffer.
                ogIdx = SoundDXManager.OutputGroupVerifyValidIndex(ogIdx);
                if ((ogIdx == NOT_FOUND) && SoundDXManager.OutputGroupTryDefaultAsAlternate)
                {
                    if (SoundDXManager.IsOutputGroupDefaultValid)
                    {
                        ogIdx = SoundDXManager.OutputGroupDefault;
                        resultMsg = "Play: Output Group is not valid. Check Output Group for this SoundItem=" + si.Name + ",  Output Group=" + si.OutputGroupIndex.ToString();
                        resultMsg += SSUtils.crlf + "Substituting Default Output Group.";
                    }
                }

                if (ogIdx != NOT_FOUND)
                {
                    // Every device in the group plays the same item; sndBuffThrdCB ends up holding
                    // the last buffer that started, or null if none did.
                    OutputGroup og = SoundDXManager.outputGroups[ogIdx];

                    // here we loop thru all the device indexes in the group, regardless of driver specified
                    foreach (int devIdx in og.devices)
                    {
                        // A device that fails keeps the buffer of one that started.
                        sndBuffThrdCB = SoundBufferThreadCreate(si, devIdx) ?? sndBuffThrdCB;
                    }
                }
                else
                {
                    resultMsg = "Play: Unable to create sound buffer. Output group is invalid. SoundItem=" + si.Name;
                }
            }
            else
            {
                sndBuffThrdCB = SoundBufferThreadCreate(si, 0);
            }

            // Any started buffer switches the state to playing; for example, an item whose
            // NaturalDuration is 2.5 seconds sets currentPlayingLenght to 2500.
            if ((sndBuffThrdCB != null))
            {
                playerState = STATE_PLAYING;
                currentPlayingLenght = (int)si.NaturalDuration.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Resolves the device for the item's driver, then creates and starts one buffer and adds
        /// it to playingSndBuffs. It returns null when no device resolves or the buffer does not
        /// start, so a caller can keep an earlier result.
        /// </summary>
        private SoundBufferThreadCB SoundBufferThreadCreate(SoundItem si, int devIdx)
        {
            string resultMsg = "";
            SoundBufferThreadCB sndBuffThrdCB = null;

            // si has driver, devIdx is provided from the output group, or fromthe device Num prop in sound item.
            int driver = si.Driver;
            int requestedDevIdx = devIdx;

            // Driver 1 checks the index with NAudioManager and may fall back to the default
            // device; driver 0 always uses the default device, whatever index was passed; any
            // other driver keeps devIdx as given.
            switch (driver)
            {
                case 1:
                    devIdx = NAudioManager.VerifyValidDevice(devIdx);
                    if ((devIdx == NOT_FOUND) && SoundDXManager.DeviceTryDefaultAsAlternate)
                    {
                        devIdx = SoundDXManager.DefaultDeviceIndex;
                        resultMsg = "Play: Device not found. Check Output Group for this SoundItem=" + si.Name + ", Device index=" + requestedDevIdx.ToString();
                        resultMsg += SSUtils.crlf + "Substituting Windows Default Playback Device.";
                    }
                    break;
                case 0:
                    devIdx = SoundDXManager.DefaultDeviceIndex;
                    break;
            }

            if (devIdx != NOT_FOUND)
            {
                bool started = false;
                sndBuffThrdCB = SoundDXManager.SoundBufferThreadCreate(si);
                // The output device is assigned only after SoundDXManager has created the buffer
                // from the item.
                sndBuffThrdCB.OutputDevice = devIdx;

                started = sndBuffThrdCB.IsStarted;
                // Only buffers that report started are played and tracked, so the tick's
                // completion check never sees one that failed.
                if (started)
                {
                    sndBuffThrdCB.SndBuffThread.Play();
                    playingSndBuffs.Add(sndBuffThrdCB);
                }
                else
                {
                    sndBuffThrdCB = null;
                    resultMsg = "Play: Sound Buffer did not initialize. SoundItem=" + si.Name;
                }
            }
            else
            {
                resultMsg = "Play: Device not initialized and or cannot be found. Check Output Group for this SoundItem=" + si.Name + ", Device index=" + requestedDevIdx.ToString();
            }

            return sndBuffThrdCB;
        }

        private void PlayingListRemoveStoppedSounds()
        {
            // Walks backwards so that RemoveAt does not shift entries not yet checked.
            for (int i = playingSndBuffs.Count - 1; i > -1; i--)
            {
                if (playingSndBuffs[i].IsCompleted)
                {
                    playingSndBuffs.RemoveAt(i);
                }
            }
        }

        private SoundItem SoundItemGetFromSoundList(int soundItemIndex)
        {
            SoundItem currSoundItem = null;
            // Out-of-range indexes such as -1 or Count give null.
            if ((soundItemIndex >= 0) & (soundItemIndex < currSoundList.soundItems.Count))
            {
                currSoundItem = currSoundList.soundItems[soundItemIndex];
            }
            return currSoundItem;
        }

        private void CancelAllSounds()
        {
            // the soundBuffThread  processes these flags and unthreads, since the SoundPlayInternal may be waiting in a delay loop.

            foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
            {
                playingSndBuff.IsCompleted = true;  // wait loop in soundbuff thread looks for false.
                playingSndBuff.KillIt = true;
            }
            PlayingListRemoveStoppedSounds();
            playingSndBuffs.Clear();
            // The player is left completed even when nothing was playing; PlayInternal sets
            // STATE_PLAYING again only when a new buffer starts.
            playerState = STATE_COMPLETED;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Pause()
        {
            // Only a playing run pauses; during the end-of-list delay the state is STATE_INDELAY
            // and the call does nothing.
            if (playerState == STATE_PLAYING)
            {
                playerState = STATE_PAUSED;

                foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
                {
                    if (playingSndBuff.IsPlaying || playingSndBuff.IsInDelay)
                    {
                        playingSndBuff.IsPaused = true;  // plus if its in delay
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Resume()
        {
            // Acts only on a run paused by Pause, and unpauses every paused buffer.
            if (playerState == STATE_PAUSED)
            {
                playerState = STATE_PLAYING;

                foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
                {
                    if (playingSndBuff.IsPaused)
                    {
                        playingSndBuff.IsPaused = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the position in milliseconds of the first buffer not yet completed and stores
        /// it, with its terse text, in bufferPosition and bufferPositionText; with no such buffer
        /// they become 0 and ":00".
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int BufferPositionMark()
        {
            bool found = false;
            TimeSpan ts;
            foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
            {
                if (!playingSndBuff.IsCompleted)
                {
                    ts = playingSndBuff.PositionTimeSpan;
                    bufferPosition = (int)ts.TotalMilliseconds;
                    bufferPositionText = SSUtils.GetFormattedTime(ts, 0, PositionDisplayFormat.Terse);
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                bufferPosition = 0;
                bufferPositionText = ":00";
            }

            return bufferPosition;
        }

        /// <summary>
        /// Only the first buffer decides the item's state, so with an output group the item counts
        /// as completed when the first device's buffer does; with no buffers the result is
        /// STATE_UNKNOWN.
        /// </summary>
        private int PlayStateCheck()
        {
            int state = STATE_UNKNOWN;
            if (playingSndBuffs.Count > 0)
            {
                state = playingSndBuffs[0].StateGet();
            }

            return state;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void PositionSet(int newPosInMillsec)
        {
            // Moves only buffers that are playing or paused; the new position is in milliseconds.
            foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
            {
                if (playingSndBuff.IsPlaying || playingSndBuff.IsPaused)
                {
                    playingSndBuff.SndBuffThread.PositionSet = newPosInMillsec;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Mute(bool mute)
        {
            // The flag is set even when nothing is playing; buffers that are playing, in delay or
            // paused are then told of the change.
            SoundDXManager.IsMuted = mute;

            foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
            {
                if (playingSndBuff.IsPlaying || playingSndBuff.IsInDelay || playingSndBuff.IsPaused)
                {
                    playingSndBuff.MuteChanged();
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void VolumeSet(int newMasterVolume)
        {
            // When ApplyVolumeFromDevice is on, newMasterVolume is ignored and each playing or
            // paused buffer takes its device's volume instead.
            bool useDeviceVol = SoundDXManager.ApplyVolumeFromDevice;
            foreach (SoundBufferThreadCB playingSndBuff in playingSndBuffs)
            {
                if (playingSndBuff.IsPlaying || playingSndBuff.IsPaused)
                {
                    if (useDeviceVol)
                    {
                        playingSndBuff.SndBuffThread.VolumeSetToDeviceValue();
                    }
                    else
                    {
                        playingSndBuff.SndBuffThread.Volume = newMasterVolume;
                    }
                }
            }
        }

        #endregion

        #region private utils

        private void ReInitPollerTimer()
        {
            timerPlayerPoller.Interval = playerPulseInterval;
            timerPlayerPoller.Elapsed += new System.Timers.ElapsedEventHandler(timerPlayerPoller_Tick);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ForceStop()
        {
            // ForceStop leaves the timer running; setting isStopped below makes the next tick stop
            // it.
            playerState = STATE_COMPLETED;
            CancelAllSounds();
            isStopped = true;
        }

        private bool PlayerInUse()
        {
            bool isInUse = false;
            // In use covers playing, paused and the end-of-list delay; ready or completed is not
            // in use.
            if (playerState == STATE_INDELAY || playerState == STATE_PLAYING || playerState == STATE_PAUSED)
            {
                isInUse = true;
            }
            return isInUse;
        }

        /// <summary>
        /// Called by the tick when the last index of a pass completes. The options are checked in a
        /// fixed order (delay, then loop, then repeat count), and the run stops when none applies.
        /// Each branch that plays again first bumps the counter, and the tick then runs that pass
        /// until the value is lastSoundItemIdx again.
        /// </summary>
        private void PlaylistEndProcessing()
        {
            //  handle pluaylist options

            //
            // if DoDelay then set up timer and
            // return and process delay in poll timer event.
            //
            if (playlistApplyDelay)
            {
                // The first call starts the delay and returns with STATE_INDELAY; once the delay
                // expires the tick calls back in with postDelayWasProcessed true and passes on to
                // the options below.
                if (!postDelayWasProcessed)
                {
                    delayTimeChecker.IntervalInMillisecs = this.playlistDelayMillisec;
                    delayTimeChecker.Reset();
                    playerState = STATE_INDELAY;
                    postDelayWasProcessed = false;

                    return;
                }
            }

            //
            // if PlayLoop then start at first list item
            //
            if (playlistLoop)
            {
                // Looping never decrements repeatsLeft, so a looped list keeps playing until
                // ForceStop.
                currPlayIdxRangeCtr.Bump();
                PlayInternal(currPlayIdxRangeCtr.Value);
                autoPlayIndexChanged = true;
                postDelayWasProcessed = false;
                return;
            }

            //
            // if play repeat number > 1 and repeatsLeft remain, restart the whole list.
            // repeatsLeft is decremented on each iteration, and
            // reinited to playbeginRepeatNumber after PlayBeginInits()
            //
            repeatsLeft--;
            // Example: PlaylistRepeatNumber 3 starts repeatsLeft at 3; the first two pass ends
            // leave 2 and 1 and each replay the list, and the third leaves 0 and stops the run, so
            // three passes play. A value of 1, 0 or less stops after one pass.
            if (repeatsLeft > 0)
            {
                currPlayIdxRangeCtr.Bump();
                PlayInternal(currPlayIdxRangeCtr.Value);
                autoPlayIndexChanged = true;
                postDelayWasProcessed = false;
                return;
            }

            //
            // if other options do not apply, the list run is ended.
            //
            playlistRunEnded = true;
            // Cancels the buffers and sets isStopped, so the next tick stops the poll timer.
            ForceStop();
        }

        /// <summary>
        /// Each pulse moves the run on by at most one step, reading the first buffer's state rather
        /// than waiting on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void timerPlayerPoller_Tick(object sender, EventArgs e)
        {
            // check sound duration has elapsed, inc the the counter and go to next list item

            if (isStopped)
            {
                // Polling stays off until the next Play starts the timer again.
                playerState = STATE_COMPLETED;
                timerPlayerPoller.Stop();
                return;
            }

            if (isSoundListEmpty)
            {
                return;
            }

            // state is STATE_READY if we are here the first time.
            if (playerState == STATE_READY)
            {
                // Only STATE_INDELAY and STATE_PLAYING are acted on below; in any other state,
                // paused or completed included, the tick does nothing.
                return;
            }

            if (playerState == STATE_INDELAY)
            {
                //
                // if in delay mode and IsExpired then
                // mark the delay as processed and
                // set play state back to playing.
                //
                if (delayTimeChecker.IsExpired)
                {
                    // The last item's buffers were not cancelled when the delay began, so the same
                    // tick falls through to the check below and can go straight to
                    // PlaylistEndProcessing, now with the delay marked done.
                    postDelayWasProcessed = true;
                    playerState = STATE_PLAYING;
                }
                else
                {
                    return;
                }
            }

            if (playerState == STATE_PLAYING)
            {
                int aState = PlayStateCheck();
                if (aState == STATE_COMPLETED)
                {
                    // Example: with lastSoundItemIdx 2 and the counter at 4, a completion plays
                    // whatever index Bump returns; once the counter reaches 2, the pass is over.
                    if (currPlayIdxRangeCtr.Value != lastSoundItemIdx)
                    {
                        // PlayInternal cancels the completed buffers before starting the next
                        // item.
                        PlayInternal(currPlayIdxRangeCtr.Bump());
                        autoPlayIndexChanged = true;
                        return;
                    }

                    if (currPlayIdxRangeCtr.Value == lastSoundItemIdx)
                    {
                        // handle playlist options
                        PlaylistEndProcessing();
                    }
                }
            }
        }

        #endregion

    }

}
