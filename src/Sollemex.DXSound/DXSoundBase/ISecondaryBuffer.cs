/*
 * Declares the contract for a secondary sound buffer. It has playback state flags, and properties
 * for volume, pan, position, size, duration and output device. It also has playback control
 * methods, plus methods to create, reopen and dispose the buffer. Dispose is declared directly,
 * and the interface does not extend IDisposable.
 */
using System;

namespace Sollemex.DXSoundBase
{
    public interface ISecondaryBuffer
    {
        //===========================
        // Accessor Methods
        //===========================
        SoundBufferThread ParentSoundBufferThread { get; set; }
        bool IsPaused { get; set; }
        bool IsCompleted { get; set; }
        bool IsPlaying { get; set; }

        int Id { get; set; }
        int Volume { get; set; }
        int Pan { get; set; }
        int MuteRestoreVolume { get; set; }
        int Position { get; set; }
        int BufferSize { get; }
        int OutputDevice { get; set; }

        TimeSpan NaturalDuration { get; }
        TimeSpan PositionTimeSpan { get; }

        //=======================
        //=== Final Methods   ===
        //=======================
        void Play();
        bool CheckCompletion();   // Watch for transition from playing to completed
        bool WaitForOpenToComplete(int delay);
        void Pause();
        void MuteChanged();
        void Resume();
        void Stop();

        void Dispose();
        bool CreateAndInitializeSoundBuffer();
        bool ReOpenSoundBuffer();
    }
}
