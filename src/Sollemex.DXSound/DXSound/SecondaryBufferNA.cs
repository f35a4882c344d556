/*
 * Plays one sound file through an NAudio WaveOut behind the ISecondaryBuffer interface. The
 * constructor takes the file and device from NAMediaAttrs; CreateAndInitializeSoundBuffer opens
 * the file through CreateInputStream, which wraps the reader in a WaveChannel32 for volume and
 * pan, and binds it to the device. Play, Pause, Resume and Stop drive the device, while
 * CheckCompletion is polled to detect the end. isBufferValid gates every stream operation and
 * Dispose clears it, after which ReOpenSoundBuffer or CreateAndInitializeSoundBuffer must open it
 * again. Volume changes work with NAudioManager.IsMuted through muteRestoreVolume.
 */
using System;
using System.IO;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;

using NAudio.Wave;
using NAudio.WindowsMediaFormat;

namespace Sollemex.DXSound {
  public class SecondaryBufferNA : ISecondaryBuffer {
    const int NOT_FOUND = -1;
    /// <summary>
    /// Volume 0 to 1000 maps to NAudio's 0.0 to 1.0, e.g. 750 becomes 0.75.
    /// </summary>
    const int VOL_NORMALIZED_RANGE = 1000;
    /// <summary>
    /// Pan is divided by this, e.g. -10000 becomes -1.0 and 2500 becomes 0.25.
    /// </summary>
    const int PAN_NORMALIZED_RANGE = 10000; // (-10000 to 10000 is full pan range)
    /// <summary>
    /// Bits of bitFlags: MASK_BIT1 is IsPlaying, MASK_BIT2 IsPaused and MASK_BIT3 IsCompleted.
    /// </summary>
    const uint MASK_BIT1 = 1u;
    const uint MASK_BIT2 = 2u;
    const uint MASK_BIT3 = 4u;
    const uint MASK_BIT4 = 8u;

    #region Data Members
    SoundBufferThread parentSoundBufferThread;

    IWavePlayer waveOutDevice;
    /// <summary>
    /// After CreateAndInitializeSoundBuffer, mainOutputStream and volumeStream hold the same
    /// WaveChannel32, as CreateInputStream both stores and returns it.
    /// </summary>
    WaveStream mainOutputStream;
    WaveChannel32 volumeStream;

    uint bitFlags;

    /// <summary>
    /// Position and volume saved by Pause; Play compares the saved volume with the parent thread's
    /// to decide whether to restart from positionTSOnPause.
    /// </summary>
    TimeSpan positionTSOnPause = new TimeSpan(0);
    int positionOnPause = 0;
    int volumeOnPause = 0;
    bool isPausedPrivate;

    int id;
    /// <summary>
    /// Volume to reapply on unmute; it also receives any value set while muted.
    /// </summary>
    int muteRestoreVolume;
    int loadTimeOut = 30000;
    TimeSpan naturalDuration = new TimeSpan(0);
    TimeSpan positionTimeSpan = new TimeSpan(0);

    NAMediaAttrs mediaAttrs;
    int outputDevice;
    int position;

    bool isBufferValid;
    int volume;
    int pan;
    #endregion

    #region Properties
    public SoundBufferThread ParentSoundBufferThread {
      get { return parentSoundBufferThread; }
      set { parentSoundBufferThread = value; }
    }
    public int Id {
      get { return id; }
      set { id = value; }
    }
    public bool IsPaused {
      get { return SSUtils.IsBitSet(bitFlags, MASK_BIT2); }
      set { bitFlags = SSUtils.BitFlagSetExclusive(bitFlags, MASK_BIT2, value); }
    }
    public bool IsCompleted {
      get { return SSUtils.IsBitSet(bitFlags, MASK_BIT3); }
      set { bitFlags = SSUtils.BitFlagSetExclusive(bitFlags, MASK_BIT3, value); }
    }
    public bool IsPlaying {
      get { return SSUtils.IsBitSet(bitFlags, MASK_BIT1); }
      set { bitFlags = SSUtils.BitFlagSetExclusive(bitFlags, MASK_BIT1, value); }
    }
    public int MuteRestoreVolume {
      get { return muteRestoreVolume; }
      set { muteRestoreVolume = value; }
    }
    public int OutputDevice {
      get { return outputDevice; }
      set { outputDevice = value; }
    }
    /// <summary>
    /// BufferSize and NaturalDuration read mediaAttrs, which CreateAndInitializeSoundBuffer fills
    /// from the opened stream; BufferSize is the duration in milliseconds, e.g. 180000 for a
    /// three-minute file.
    /// </summary>
    public int BufferSize {
      get { return mediaAttrs.BufferSize; }
    }
    public TimeSpan NaturalDuration {
      get { return mediaAttrs.NaturalDuration; }
    }
    /// <summary>
    /// Reads the live stream time while the buffer is valid, otherwise returns the last value seen,
    /// so it stays readable after Dispose.
    /// </summary>
    public TimeSpan PositionTimeSpan {
      get {
        if (IsBufferValid) {
          positionTimeSpan = mainOutputStream.CurrentTime;
        }
        return positionTimeSpan;
      }
    }
    public int Position {
      get {
        if (IsBufferValid) {
          position = (int) PositionTimeSpan.TotalMilliseconds;
        }
        return position;
      }
      // Seeks the stream to the given milliseconds; ignored while the buffer is invalid.
      set {
        if (IsBufferValid) {
          position = value;
          long sysTime = position * TimeSpanMod.OneMilliSecInSystemTicks;
          positionTimeSpan = new TimeSpan(sysTime);
          mainOutputStream.CurrentTime = positionTimeSpan; 
        }
      }
    }

    public bool IsBufferValid {
      get { return isBufferValid; }
      set { isBufferValid = value; }
    }
    public int Volume {
      get { return volume; }
      // While muted, the value only goes to muteRestoreVolume so the stream stays silent until
      // MuteChanged restores it; while invalid, the value is dropped.
      set {
        if (IsBufferValid) {
          if (NAudioManager.IsMuted) {
            muteRestoreVolume = value;
            return;
          }
          volume = value;
          float naVol = GetNAVolume(volume);
          volumeStream.Volume = naVol;
        }
      }
    }
    #endregion

    #region Constructors and Destructors
    public SecondaryBufferNA(NAMediaAttrs aNAMediaAttrs) {
      mediaAttrs = aNAMediaAttrs;
      outputDevice = mediaAttrs.OutputDevice;
    }
    #endregion

    #region Public Functions
    //Convert to NAudio volume (between 0.0 and 1.0)
    private float GetNAVolume(int volumeIn) {
      // Not clamped: 1200 gives 1.2.
      return volumeIn /(float)VOL_NORMALIZED_RANGE;
    }
    /// <summary>
    /// On mute, saves the current volume and silences the stream; on unmute, goes through the
    /// Volume setter, which with IsMuted now false applies the saved value. Completed or invalid
    /// buffers are left alone.
    /// </summary>
    public void MuteChanged() {
      if (IsBufferValid & (IsCompleted == false)) {
        if (NAudioManager.IsMuted) {
          muteRestoreVolume = volume;
          if (IsBufferValid) { volumeStream.Volume = 0f; }
          return;
        }
        else {
          Volume = muteRestoreVolume;
        }
      }
    }
    #endregion

    public bool CreateAndInitializeSoundBuffer() {
      string msgLogStr = "";
      bool foundDevice = false;

      // A null attribute set or an empty file name fails before any device or file is opened.
      if (mediaAttrs == null) {
        return false;
      }
      if (mediaAttrs.SoundFile == "") {
        return false;
      }

      int devIndex = outputDevice;
      // An invalid device is logged; with DeviceTryDefaultAsAlternate on, devIndex becomes
      // NOT_FOUND so DeviceNumber below is left at WaveOut's default.
      if (NAudioManager.VerifyValidDevice(devIndex) == NOT_FOUND) {
        msgLogStr = SSUtils.audioDriverNames[(int)AudioDriverType.NAudio] + " Error: Requested device is invalid. Device=" +
          devIndex.ToString();
        NAudioManager.MessageUICallbackHandler.Invoke(msgLogStr, Severity.Error, true);
        devIndex = NOT_FOUND;
        if (SoundDXManager.DeviceTryDefaultAsAlternate == false) {
          return false;
        }
      }

      try {
        WaveOut tempOutDevice = new WaveOut() {
          DesiredLatency = 100,
          NumberOfBuffers = 2
        };

        if (devIndex != NOT_FOUND) {
          // devIndex is a position in SoundDXManager.deviceAttrsList, while WaveOut needs the
          // DeviceId stored there.
          tempOutDevice.DeviceNumber = SoundDXManager.deviceAttrsList[devIndex].DeviceId;
        }
        waveOutDevice = tempOutDevice;

        mainOutputStream = this.CreateInputStream(mediaAttrs.SoundFile);
        waveOutDevice.Init(mainOutputStream);
        // The attributes are filled in from the opened stream, as NAMediaAttrs describes.
        mediaAttrs.NaturalDuration = mainOutputStream.TotalTime;
        mediaAttrs.BufferSize = (int)mediaAttrs.NaturalDuration.TotalMilliseconds;

        IsBufferValid = true;
        IsCompleted = false;
        foundDevice = true;
      }
      catch (Exception excp) {
        string audioTypeStr = SSUtils.audioDriverNames[(int)AudioDriverType.NAudio];
        msgLogStr = audioTypeStr + ": Initialize audio failed. Message: " + excp.Message + " SoundItem=" + mediaAttrs.Name;
        NAudioManager.MessageUICallbackHandler.Invoke(msgLogStr, Severity.Error, true);
        foundDevice = false;
        // Releases what opened before the failure, so a retry does not leak the file or device.
        Dispose();
      }

      // A buffer opened while muted starts silent; Play's later Volume assignment then only
      // updates muteRestoreVolume.
      if (IsBufferValid && NAudioManager.IsMuted) { volumeStream.Volume = 0f; }
      return foundDevice;
    }

    public bool ReOpenSoundBuffer() {
      bool reOpenedOk = false;

      if (IsBufferValid) { // (if Buffer was Closed. need to open, just need to stop and reset position).
        waveOutDevice.Stop();
        Position = 0;
        IsCompleted = false;
        reOpenedOk = true;
      }
      else {
        reOpenedOk = CreateAndInitializeSoundBuffer();
      }

      return reOpenedOk;
    }
    private WaveStream CreateInputStream(string fileName) {
      string audioTypeStr = SSUtils.audioDriverNames[(int)AudioDriverType.NAudio];
      string msgLogStr = "";
      // Upper-casing makes the match case-insensitive, e.g. "song.Mp3" selects the MP3 reader; a
      // name with no extension gives an empty string and reaches default.
      string ext = Path.GetExtension(fileName).ToUpper();
      WaveChannel32 tempVolumeStream = null;
      WaveStream mainOutStream;

      switch (ext) {
        case ".MP3": {
            WaveStream mp3FileReader = new Mp3FileReader(fileName);
            tempVolumeStream = new WaveChannel32(mp3FileReader);
            break;
          }

        case ".WMA": {
            mainOutStream = new WMAFileReader(fileName);
            tempVolumeStream = new WaveChannel32(mainOutStream);
            break;
          }
        case ".WAV":
        case ".WAVE": {
            mainOutStream = new WaveFileReader(fileName);
            tempVolumeStream = new WaveChannel32(mainOutStream);
            break;
          }
        case ".AIFF":
        case ".AIF": {
            mainOutStream = new AiffFileReader(fileName);
            tempVolumeStream = new WaveChannel32(mainOutStream);
            break;
          }
        default: {
            msgLogStr = audioTypeStr + "Error: File type (extension) not supported by this driver. Filename= " + fileName;
            NAudioManager.MessageUICallbackHandler.Invoke(msgLogStr, Severity.Error, true);
            break;
          }
      }

      // An unsupported extension leaves null here, which is logged and returned to the caller.
      volumeStream = tempVolumeStream;
      if (tempVolumeStream == null) {
        msgLogStr = audioTypeStr + "Error: Read Media of audio file Failed. Filename= " + fileName;
        NAudioManager.MessageUICallbackHandler.Invoke(msgLogStr, Severity.Error, true);
      }

      return tempVolumeStream;
    }
    /// <summary>
    /// Like Volume, ignored while the buffer is invalid.
    /// </summary>
    public int Pan {
      get { return pan; }
      set {
        if (IsBufferValid) {
          pan = value;
          float naPan = GetNAPan(pan);
          volumeStream.Pan = naPan;
        }
      }
    }
    private float GetNAPan(int panValue) {
      return panValue / (float)PAN_NORMALIZED_RANGE;
    }

    /// <summary>
    /// Returns at once when already completed. A missing device, or one in Stopped state, including
    /// one not yet played, counts as completed; otherwise reaching the natural duration disposes
    /// the buffer and marks it completed.
    /// </summary>
    public bool CheckCompletion() {
      if (IsCompleted) {
        return IsCompleted;
      }

      if (IsCompleted == false) {
        if (waveOutDevice == null) {
          IsCompleted = true;
          return IsCompleted;
        }
        PlaybackState playbackState = waveOutDevice.PlaybackState;
        if (playbackState == PlaybackState.Stopped) {
          IsCompleted = true;
          return IsCompleted;
        }
      }

      if (PositionTimeSpan >= NaturalDuration) {
        this.Dispose();
        IsCompleted = true;
      }

      return IsCompleted;
    }
    public void Play() {
      if (IsBufferValid & (IsCompleted == false)) {
        // isPausedPrivate and volumeOnPause come from Pause; the comparison reads the parent
        // thread's volume, so ParentSoundBufferThread must be set before Play.
        if (isPausedPrivate & (volumeOnPause != parentSoundBufferThread.Volume)) {
          //(if paused, and the volume has changed, we are going to have to start the sound stream over, because it
          // is not possible to change the volume of an already started input stream.
          waveOutDevice.Stop();
          mainOutputStream.CurrentTime = positionTSOnPause;
        }

        // Applies the parent's current volume on every start, or stores it for unmute when muted.
        Volume = parentSoundBufferThread.Volume;
        waveOutDevice.Play();
        IsPlaying = true;

        isPausedPrivate = false;
      }
    }
    public void Stop() {
      if (IsBufferValid) {
        waveOutDevice.Stop();
      }
      // A stopped buffer is disposed, so playing it again needs ReOpenSoundBuffer, which reopens
      // the file because IsBufferValid is now false.
      IsCompleted = true;
      Dispose();
    }

    public void Pause() {
      if (IsBufferValid & (IsCompleted == false)) {
        waveOutDevice.Pause();
        IsPaused = true;

        isPausedPrivate = true;
        // Saved for Play, which restarts from here if the volume has changed meanwhile.
        positionTSOnPause = PositionTimeSpan;
        volumeOnPause = volume;
      }
    }
    public void Resume() {
      // Acts only when the IsPaused flag is set, then resumes through Play.
      if (IsBufferValid & (IsCompleted == false)  & IsPaused) {
        Play();
      }
    }
    public void Dispose() {
      // Flags are cleared first so Volume, Pan and Position ignore calls from here on; the null
      // checks let it run again, as from Stop, CheckCompletion and the failure path, without
      // touching released objects.
      IsCompleted = true;
      IsBufferValid = false;

      if (waveOutDevice != null) { waveOutDevice.Stop(); }
      if (mainOutputStream != null) {
        volumeStream.Close();
        volumeStream = null;
        mainOutputStream.Close();
        mainOutputStream = null;
      }

      if (waveOutDevice != null) { waveOutDevice.Dispose(); waveOutDevice = null; }
    }
    /// <summary>
    /// Opening finishes within CreateAndInitializeSoundBuffer, so this reports success at once and
    /// ignores the timeout.
    /// </summary>
    public bool WaitForOpenToComplete(int timeoutInMillisecIn) {
      return true;
    }
  }
}
