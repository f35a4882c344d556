// Stand-in for NAudio's WMAFileReader. Windows Media decoding needs Windows' Media Format runtime,
// which no package serves here, so opening a file always fails with NotSupportedException.
using System;

using NAudio.Wave;

namespace NAudio.WindowsMediaFormat
{
    public class WMAFileReader : WaveStream
    {
        public WMAFileReader(string fileName)
        {
            throw new NotSupportedException(
                "Windows Media decoding needs the Windows Media Format runtime, which is not available here: " + fileName);
        }

        public override WaveFormat WaveFormat
        {
            get { throw new NotSupportedException(); }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }
    }
}
