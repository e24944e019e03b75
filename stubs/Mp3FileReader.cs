// Stand-in for NAudio's Mp3FileReader, which is Windows-only (it decodes through the ACM codec):
// this one decodes with NLayer's managed MpegFile and hands its IEEE float samples on.
using NLayer;

namespace NAudio.Wave
{
    /// <summary>
    /// NAudio's own Mp3FileReader reports 16-bit PCM, while this stub reports 32-bit IEEE float, so
    /// samples are 4 bytes and file names built from the format carry 32 bits.
    /// </summary>
    class Mp3FileReader : WaveStream
    {
        private readonly MpegFile mpegFile;
        private readonly WaveFormat waveFormat;

        public Mp3FileReader(string fileName)
        {
            mpegFile = new MpegFile(fileName);
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
        }

        public override WaveFormat WaveFormat => waveFormat;

        public override long Length => mpegFile.Length;

        public override long Position
        {
            get => mpegFile.Position;
            set => mpegFile.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return mpegFile.ReadSamples(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) mpegFile.Dispose();
            base.Dispose(disposing);
        }
    }
}
