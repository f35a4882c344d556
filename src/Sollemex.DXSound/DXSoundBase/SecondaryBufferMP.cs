/*
 * Plays one SoundItem's file through a WPF MediaPlayer behind ISecondaryBuffer.
 * CreateAndInitializeSoundBuffer, or ReOpenSoundBuffer, must run before playback: it opens the
 * file and blocks, polling, until the player reports a duration or the timeout passes. Play,
 * Pause, Resume and the volume, pan and position setters act only while the player exists and has
 * audio. CheckCompletion and Stop close the player through Dispose and set the completed flag,
 * after which Play does nothing until the buffer is reopened.
 */
using System;
using System.Windows.Media;

using Sollemex.Utils;
using Sollemex.UtilsBase;
using Sollemex.DXSound;

namespace Sollemex.DXSoundBase
{
	public class SecondaryBufferMP : ISecondaryBuffer
	{
		/// <summary>
		/// Volume 0..1000 maps to MediaPlayer's 0.0..1.0, e.g. 500 gives 0.5; pan -10000..10000
		/// maps to Balance -1.0..1.0, e.g. -2500 gives -0.25.
		/// </summary>
		const int VOL_NORMALIZED_RANGE = 1000;
		const int PAN_NORMALIZED_RANGE = 10000;		// Pan -10000 to 10000

		const uint MASK_BIT1 = 0x1;
		const uint MASK_BIT2 = 0x2;
		const uint MASK_BIT3 = 0x4;
		const uint MASK_BIT4 = 0x8;

		SoundBufferThread	parentSoundBufferThread;
		MediaPlayer			mp;
		Uri					uri;

		/// <summary>
		/// Replaced in the constructor by SoundDXManager.BufferCreateTimeout.
		/// </summary>
		int loadTimeOut = 5000;

		int muteRestoreVolume;

		SoundItem			soundItem;

		int				outputDevice;
		int				position;
		int				pan;
		int				volume;
		int				id;


		TimeSpan		naturalDuration = new TimeSpan(0);
		TimeSpan		positionTimeSpan = new TimeSpan(0);

		UInt32			bitFlags;

		public SoundBufferThread ParentSoundBufferThread
		{
			set { parentSoundBufferThread = value; }
			get { return parentSoundBufferThread; }
		}

		public int MuteRestoreVolume
		{
			set { muteRestoreVolume = value; }
			get { return muteRestoreVolume; }
		}

		public int OutputDevice
		{
			set { outputDevice = value; }
			get { return outputDevice; }
		}

		public SecondaryBufferMP(SoundItem si)
		{
			soundItem = si;
			loadTimeOut = SoundDXManager.BufferCreateTimeout;
		}

		public int BufferSize
		{
			get { return soundItem.BufferSize; }
		}

		public System.TimeSpan NaturalDuration
		{
			get { return soundItem.NaturalDuration; }
		}

		public System.TimeSpan PositionTimeSpan
		{
			get
			{
				if (this.IsBufferValid())
				{
					positionTimeSpan = mp.Position;
				}
				return positionTimeSpan;
			}
		}

		/// <summary>
		/// While the player has no audio the getter returns the last cached value and the setter
		/// drops the new one; Pan and Volume behave the same.
		/// </summary>
		public int Position
		{
			get
			{
				if (this.IsBufferValid())
				{
					double positionValue = mp.Position.TotalMilliseconds;
					position = (int)positionValue;
				}
				return position;
			}
			set
			{
				if (this.IsBufferValid())
				{
					position = value;
					// use time span mod to convert ms to system ticks (long)
					long mStoTicks = position * TimeSpanMod.OneMilliSecInSystemTicks;
					// set position member var
					this.positionTimeSpan = new TimeSpan(mStoTicks);
					// set playing position
					mp.Position = positionTimeSpan;
				}
			}
		}

		public int Pan
		{
			get { return pan; }
			set
			{
				if (this.IsBufferValid())
				{
					pan = value;
					// set playing pan in balance
					double panValue = GetMPPan(pan);	// given -10000 to 10000, change to -1.0 to 1.0
					mp.Balance = panValue;
				}
			}
		}
		public int Volume
		{
			get { return this.volume; }
			set
			{
				if (this.IsBufferValid())
				{
					this.volume = value;
					double volumeValue = GetMPVolume(volume);
					mp.Volume = volumeValue; 
				}
			}
		}

		public int Id
		{
			set { id = value; }
			get { return id; }
		}

		// SOUND BUFFER FLAGS / STATUS PROPERTIES
		public bool IsPaused
		{
			set { bitFlags = SSUtils.BitFlagSetExclusive(bitFlags, MASK_BIT2, value); }
			get { return SSUtils.IsBitSet(bitFlags, MASK_BIT2); }
		}

		public bool IsCompleted
		{
			set { bitFlags = SSUtils.BitFlagSetExclusive(bitFlags, MASK_BIT3, value); }
			get { return SSUtils.IsBitSet(bitFlags, MASK_BIT3); }
		}

		public bool IsPlaying
		{
			set { bitFlags = SSUtils.BitFlagSetExclusive(bitFlags, MASK_BIT1, value); }
			get { return SSUtils.IsBitSet(bitFlags, MASK_BIT1); }
		}



		/// <summary>
		/// A missing file returns false at once with no message. Otherwise it sleeps in 50 ms steps
		/// on the calling thread until NaturalDuration has a time span, e.g. at most 100 steps for
		/// 5000 ms; a null player or a non-positive timeout skips polling and reports failure.
		/// </summary>
		public bool WaitForOpenToComplete(int timeoutInMillisecIn)
		{
			string msg;
			string filename;

			bool exists = System.IO.File.Exists(soundItem.SoundFile);
			if (!exists)
				return exists;


			int timeout = timeoutInMillisecIn, waitInc = 50;
			bool openSuccess = false;
			if (mp != null && timeout > 0)
			{
				bool waiting = true;
				do{
					System.Threading.Thread.Sleep(waitInc);
					timeout = timeout - waitInc;
		
					if (mp.NaturalDuration.HasTimeSpan)
					{
						openSuccess = true;
						waiting = false;
						break;
					}
					if (timeout <= 0)
					{
						waiting = false;
						break;
					}
				} while (waiting);
			}

			if (!openSuccess)
			{
				filename = System.IO.Path.GetFileName(soundItem.SoundFile);
				msg = SSUtils.audioDriverNames[0] + " Error: File Open failed or timed out. Filename: " + filename;
				SoundDXManager.MessageUICallbackHandler(msg, Severity.Warning1, true);
			}

			return openSuccess;
		}

		public void Play()
		{
			// Mute is copied from the manager on each call, so a restart follows the global
			// setting.
			if (IsBufferValid() & !IsCompleted)
			{
				mp.IsMuted = SoundDXManager.IsMuted;
				mp.Play();

				this.IsPlaying = true;
			}
		}

		/// <summary>
		/// Completion is sticky: once set, or once the player is gone, this returns true without
		/// touching the player; reaching the natural duration closes the player.
		/// </summary>
		public bool CheckCompletion()
		{
			if (IsCompleted)
			{ return IsCompleted; }

			if ((!IsCompleted) & (mp == null))
			{
				IsCompleted = true;
				return IsCompleted;
			}

			if (mp.Position >=  mp.NaturalDuration)
			{
				// Mark this buff is complete
				this.Dispose();
				this.IsCompleted = true;
			}


			return IsCompleted;
		}

		public void MuteChanged() {
			if (IsBufferValid() & !IsCompleted)
			{
				mp.IsMuted = SoundDXManager.IsMuted;
			}
		}

		public void Pause()
		{
			if (IsBufferValid() & !IsCompleted)
			{
				mp.Pause();

				this.IsPaused = true;
			}
		}

		public void Resume()
		{
			if (IsBufferValid() & !IsCompleted & this.IsPaused)
			{
				this.Play();
			}
		}

		/// <summary>
		/// A player still opening, or a file with no audio track, counts as invalid.
		/// </summary>
		private bool IsBufferValid()
		{
			bool valid = false;
			if (mp != null)
			{
				valid = mp.HasAudio;
			}
			return valid;
		}

		public void Stop()
		{
			if (IsBufferValid())
				mp.Stop();
			// Marked complete and closed even when invalid, so a later Play needs
			// ReOpenSoundBuffer first.
			IsCompleted = true;
			this.Dispose();
		}


		private double GetMPVolume(int volumePercent)
		{
			return (double)volumePercent / VOL_NORMALIZED_RANGE;
		}

		private double GetMPPan(int panValue)
		{
			return (double)panValue / PAN_NORMALIZED_RANGE;
		}


		/// <summary>
		/// Closes any player, with audio or not, drops the reference and marks the buffer
		/// complete.
		/// </summary>
		public void Dispose()
		{
			if (mp != null)
			{
				mp.Close();
			}
			IsCompleted = true;
			mp = null;
		}

		/// <summary>
		/// A live player is rewound to 0 and reused; after Stop or completion the player is gone,
		/// so this recreates it from the file.
		/// </summary>
		public bool ReOpenSoundBuffer()
		{
			bool success = false;

			if (IsBufferValid())
			{
				mp.Stop();
				this.Position = 0;

				this.IsCompleted = false;
				success = true;
			}
			else
			{
				success = CreateAndInitializeSoundBuffer();
			}

			return success;
		}

		public bool CreateAndInitializeSoundBuffer()
		{
			bool success = false;

			if (soundItem == null)
				return false;
			if (soundItem.SoundFile == "")
				return false;

			// Closes any earlier player before a new one replaces mp.
			Dispose();

			string errStr;
			try
			{
				mp = new MediaPlayer();
				// The file path is used as an absolute URI; a relative path throws
				// UriFormatException, which the catch reports.
				uri = new Uri(soundItem.SoundFile);
				mp.Open(uri);
				success = WaitForOpenToComplete(this.loadTimeOut);
				if (success)
				{
					if (mp.NaturalDuration.HasTimeSpan)
					{
						soundItem.NaturalDuration = new TimeSpan(mp.NaturalDuration.TimeSpan.Ticks);
					}
				}
				// Cleared even when the open timed out; IsBufferValid still keeps playback off if
				// no audio arrived.
				IsCompleted = false;
			}
			catch (Exception oex)
			{
				errStr = SSUtils.audioDriverNames[0] + " Error: On buffer create. Message: " + oex.Message + " SoundItem=" + soundItem.Name;
				SoundDXManager.MessageUICallbackHandler(errStr, Severity.Warning1, true);
				success = false;
			}
			return success;
		}
	}
}
