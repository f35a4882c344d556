/*
 * Relays live audio from one capture device to each valid device of an output group using NAudio.
 * BroadcastStart opens a WaveIn on CaptureDeviceIndex and, per target device, a WaveOut fed by its
 * own BufferedWaveProvider; each captured block is copied into all the buffers.
 * CaptureDeviceIndex, TargetOutputGroup, WaveFormatDef and Latency must be set before
 * BroadcastStart, which reads them all. Mute and VolumeSet adjust the running outputs, and
 * BroadcastStop tears everything down; isCapturing makes a repeated start or stop do nothing.
 */
using System;
using System.Collections.Generic;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSoundBase;

using NAudio.Wave;
using NAudio.WindowsMediaFormat;

namespace Sollemex.DXSound {
  public class MicPlugin {
    private const int NOT_FOUND = -1;

    #region Constructors and Destructors
    public MicPlugin() {
    }
    #endregion

    #region Data Members
    bool isCapturing;
    List<BufferedWaveProvider> bufferedWaves = new List<BufferedWaveProvider>();
    List<DeviceAttrs> deviceAttrsList;
    int captureDeviceIndex;
    /// <summary>
    /// deviceAttrsList index of each started output, in the same order as captureWaveOuts, so Mute
    /// and VolumeSet can find a device's volume by position.
    /// </summary>
    List<int> captureDevsIdx = new List<int>();
    /// <summary>
    /// Kept in step with masterVolume by the MasterVolume setter; 1000 pairs with 1.0f here.
    /// </summary>
    float masterVolumeFlt = 1.0f;
    int masterVolume = 1000;
    int latency;

    OutputGroup targetOutputGroup;
    List<WaveOut> captureWaveOuts = new List<WaveOut>();

    WaveFormatDef waveFormatDef = new WaveFormatDef();

    WaveIn waveIn;
    #endregion

    #region Properties
    public bool IsCapturing {
      get { return isCapturing; }
      set { isCapturing = value; }
    }
    public int MasterVolume {
      get { return masterVolume; }
      set {
        masterVolume = value;
        masterVolumeFlt = NAudioManager.GetNAVolume(masterVolume);
      }
    }
    public int CaptureDeviceIndex {
      get { return captureDeviceIndex; }
      set { captureDeviceIndex = value; }
    }
    public int Latency {
      get { return latency; }
      set { latency = value; }
    }
    public OutputGroup TargetOutputGroup {
      get { return targetOutputGroup; }
      set { targetOutputGroup = value; }
    }
    public WaveFormatDef WaveFormatDef {
      get { return waveFormatDef; }
      set { waveFormatDef = value; }
    }
    #endregion

    public void BroadcastStart() {
      if (isCapturing) { return; }

      deviceAttrsList = SoundDXManager.DeviceAttrsListGet();
      captureDevsIdx.Clear();

      waveIn = new WaveIn();
      waveIn.DeviceNumber = captureDeviceIndex;
      waveIn.DataAvailable += waveIn_DataAvailable;
      // The capture and every output use formats built from the same WaveFormatDef, so recorded
      // bytes are passed on without conversion.
      waveIn.WaveFormat = new WaveFormat(waveFormatDef.SampleRate, waveFormatDef.BitDepth, waveFormatDef.Channels);
      waveIn.StartRecording();

      WaveOut waveOut;
      BufferedWaveProvider bufferedWaveProvider;

      int nbrTargetDevices = targetOutputGroup.devices.Length;
      int devIndex = 0;
      for (int i = 0; i < nbrTargetDevices; i++) {
        devIndex = targetOutputGroup.devices[i];
        // Devices that fail VerifyValidDevice are skipped, so there may be fewer outputs than
        // devices in the group.
        devIndex = NAudioManager.VerifyValidDevice(devIndex);
        if (devIndex != NOT_FOUND) {
          waveOut = new WaveOut();
          WaveFormat waveFormat = new WaveFormat(waveFormatDef.SampleRate, waveFormatDef.BitDepth, waveFormatDef.Channels);
          bufferedWaveProvider = new BufferedWaveProvider(waveFormat);
          // A lagging output drops excess audio instead of raising an error when its buffer fills.
          bufferedWaveProvider.DiscardOnBufferOverflow = true;

          waveOut.DeviceNumber = deviceAttrsList[devIndex].DeviceId;
          waveOut.DesiredLatency = latency;
          waveOut.Init(bufferedWaveProvider);
          // Starts at the device or stored master volume, as Mute and VolumeSet apply it.
          waveOut.Volume = SoundDXManager.ApplyVolumeFromDevice ? NAudioManager.GetNAVolume(deviceAttrsList[devIndex].Volume) : masterVolumeFlt;
          captureWaveOuts.Add(waveOut);
          bufferedWaves.Add(bufferedWaveProvider);

          captureDevsIdx.Add(devIndex);
        }
      }

      // Playback starts only after every output has been created and initialized.
      foreach (WaveOut playWaveOut in captureWaveOuts) {
        playWaveOut.Play();
      }

      isCapturing = true;
    }
    /// <summary>
    /// Runs for each recorded block and copies the same bytes into every output buffer;
    /// BytesRecorded limits the copy to the filled part of e.Buffer.
    /// </summary>
    void waveIn_DataAvailable(object sender, WaveInEventArgs e) {
      foreach (BufferedWaveProvider playWaveProvider in bufferedWaves) {
        playWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
      }
    }
    public void BroadcastStop() {
      if (isCapturing == false) { return; }
      // Recording stops first, so no new blocks arrive while the outputs are stopped and disposed.
      if (waveIn != null) { waveIn.StopRecording(); }

      foreach (WaveOut playWaveOut in captureWaveOuts) {
        playWaveOut.Stop();
        playWaveOut.Dispose();
      }
      captureWaveOuts.Clear();
      bufferedWaves.Clear();
      if (waveIn != null) { waveIn.Dispose(); waveIn = null; }
      isCapturing = false;
    }

    /// <summary>
    /// Muting sets each output to 0; unmuting restores either each device's volume from the list
    /// fetched at BroadcastStart or the master volume, as SoundDXManager.ApplyVolumeFromDevice
    /// selects.
    /// </summary>
    public void Mute(bool mute) {
      if (isCapturing == false) { return; }

      int devIndex = 0;
      int vol = 0;
      float fltVol = 0;
      bool applyDevVol = SoundDXManager.ApplyVolumeFromDevice;

      int i = 0;
      foreach (WaveOut waveOut in captureWaveOuts) {
        if (mute) {
          waveOut.Volume = 0;
        }
        else if (applyDevVol) {
          devIndex = captureDevsIdx[i];
          vol = deviceAttrsList[devIndex].Volume;
          fltVol = NAudioManager.GetNAVolume(vol);
          waveOut.Volume = fltVol;
        }
        else {
          waveOut.Volume = masterVolumeFlt;
        }
        i++;
      }
    }

    /// <summary>
    /// The master volume is stored even when not capturing, so the next BroadcastStart uses it;
    /// while device volumes apply, outputs are reset to their device volumes and the new master
    /// only waits in the field.
    /// </summary>
    public void VolumeSet(int newMasterVolume) {
      MasterVolume = newMasterVolume;
      if (isCapturing == false) { return; }

      int devIndex = 0;
      int vol = 0;
      float fltVol = 0;
      bool applyDevVol = SoundDXManager.ApplyVolumeFromDevice;

      int i = 0;
      foreach (WaveOut waveOut in captureWaveOuts) {
        if (applyDevVol) {
          devIndex = captureDevsIdx[i];
          vol = deviceAttrsList[devIndex].Volume;
          fltVol = NAudioManager.GetNAVolume(vol);
          waveOut.Volume = fltVol;
        }
        else {
          waveOut.Volume = masterVolumeFlt;
        }
        i++;
      }
    }
  }
}
