/*
 * Reads big-endian binary values from a file opened for exclusive access. Multi-byte values are
 * read as raw bytes and reversed before BitConverter decodes them, which gives the big-endian
 * value on a little-endian host.
 */
using System;
using System.Text;
using System.IO;

namespace GarvoVan
{
    public class DataInputStream
    {
        private FileStream   _stream;
        private BinaryReader _reader;

        public DataInputStream(string path)
        {
            // FileShare.None blocks any other open of the file while this reader holds it.
            _stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
            _reader = new BinaryReader(_stream, Encoding.UTF8, false);
        }

        public char readChar()
        {
            var b1 = _reader.ReadByte();
            var b2 = _reader.ReadByte();
            // High byte first: the bytes 0x00 0x41 give 'A'.
            return (char) ((b1 << 8) | b2);
        }

        public int readInt()
        {
            // At end of file ReadBytes returns fewer than four bytes and BitConverter then throws.
            // The bytes 00 00 01 02 reverse to 02 01 00 00 and read as 258.
            var bytes = _reader.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        public float readFloat()
        {
            var bytes = _reader.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }

        public int readByte()
        {
            // The result is unsigned, from 0 to 255.
            return _reader.ReadByte();
        }

        public int readShort()
        {
            // The short is sign-extended to int, so FF FE gives -2.
            var bytes = _reader.ReadBytes(2);
            Array.Reverse(bytes);
            return BitConverter.ToInt16(bytes, 0);
        }
    }
}
