/*
 * Decodes an audio file of 8-bit mu-law samples into 16-bit PCM, wraps the result in an in-memory
 * WAV image and plays it through SoundPlayer. The constructor does all the decoding and building.
 * loop and stop only drive the player built there, so a clip can be started and stopped repeatedly
 * without decoding again.
 */
using System;
using System.IO;
using System.Linq;
using System.Media;

namespace GarvoVan
{
    public class AudioClip
    {
        private Stream        _stream;
        private SoundPlayer   _player;
        /// <summary>
        /// Canonical 44-byte WAV header; its RIFF and data size fields are set to each clip's
        /// length.
        /// </summary>
        private readonly byte[] _riffHeader = new byte[]
            { 82, 73, 70, 70, 36, 65, 97, 0, 87, 65, 86, 69, 102, 109, 116, 32, 16, 0, 0,
              0, 1, 0, 1, 0, 0, 32, 0, 0, 0, 64, 0, 0, 2, 0, 16, 0, 100, 97, 116, 97, 0,
              65, 97, 0 };

        public AudioClip(string path)
        {
            var data = File.ReadAllBytes(path);
            // Every byte after the first 28 is treated as one sample.
            var uLawBytes = data.Skip(28);
            // Standard mu-law expansion: invert the byte, take bit 7 as the sign, bits 4-6 as the
            // exponent and the low four bits plus an implied 0x10 as the mantissa, then remove the
            // 0x84 bias. For example, 0xFF decodes to 0 and 0x00 to -32124.
            var samples = from s         in uLawBytes
                          let               x    = ~s
                          let               sign = x & 0x80
                          let               e    = (x & 0x70) >> 4
                          let               m    = x & 0xf | 0x10
                          let               y    = (((m << 1) + 1) << (e + 2)) - 0x84
                          select (short)    (sign == 0 ? y : -y);

            // The query is lazy, so Count and ToArray each run the decoding; each sample takes two
            // bytes.
            var bytes = new byte[samples.Count() * 2];
            Buffer.BlockCopy(samples.ToArray(), 0, bytes, 0, bytes.Length);
            // Because _riffHeader is an instance field, each clip patches its own copy. For 1000
            // input samples the data size is 2000 and the RIFF size is 2036.
            BitConverter.GetBytes(36 + bytes.Length).CopyTo(_riffHeader, 4);
            BitConverter.GetBytes(bytes.Length).CopyTo(_riffHeader, 40);

            var total = _riffHeader.Concat(bytes).ToArray();
            // SoundPlayer reads the WAV from this stream, so the stream is kept for the clip's
            // lifetime.
            _stream = new MemoryStream(total);
            _player = new SoundPlayer(_stream);
        }

        public void loop()
        {
            _player.PlayLooping();
        }

        public void stop()
        {
            _player.Stop();
        }
    }
}
