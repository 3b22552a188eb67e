// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CommonLang.IO
{
    /// <summary>
    /// Little-endian binary writer: UTF as a VS32 byte count (-1 for null) then UTF-8 bytes, VS32 as a
    /// zigzag varint, Enum8 as one byte, Ext as a presence byte then the object, lists as a VS32 count
    /// (-1 for null) then the items. InputStream reads the same layout back.
    /// </summary>
    public class OutputStream : IOutputStream
    {
        private readonly BinaryWriter mWriter;

        /// <summary>
        /// Writes into a new MemoryStream; ToArray gives the bytes.
        /// </summary>
        public OutputStream() : this(new MemoryStream())
        {
        }

        public OutputStream(Stream stream)
        {
            mWriter = new BinaryWriter(stream, Encoding.UTF8, true);
        }

        public Stream BaseStream
        {
            get { return mWriter.BaseStream; }
        }

        public byte[] ToArray()
        {
            mWriter.Flush();
            MemoryStream mem = mWriter.BaseStream as MemoryStream;
            return mem != null ? mem.ToArray() : null;
        }

        public void PutUTF(string value)
        {
            if (value == null)
            {
                PutVS32(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            PutVS32(bytes.Length);
            mWriter.Write(bytes);
        }

        public void PutU8(byte value)
        {
            mWriter.Write(value);
        }

        public void PutS32(int value)
        {
            mWriter.Write(value);
        }

        public void PutVS32(int value)
        {
            uint v = (uint)((value << 1) ^ (value >> 31));
            while (v >= 0x80)
            {
                mWriter.Write((byte)(v | 0x80));
                v >>= 7;
            }
            mWriter.Write((byte)v);
        }

        public void PutU32(uint value)
        {
            mWriter.Write(value);
        }

        public void PutS64(long value)
        {
            mWriter.Write(value);
        }

        public void PutEnum8<T>(T value)
        {
            PutU8((byte)Convert.ToInt64(value));
        }

        public void PutExt(IExternalizable value)
        {
            if (value == null)
            {
                PutU8(0);
                return;
            }
            PutU8(1);
            value.WriteExternal(this);
        }

        public void PutList<T>(List<T> list, Action<T> putItem)
        {
            if (list == null)
            {
                PutVS32(-1);
                return;
            }
            PutVS32(list.Count);
            foreach (T item in list)
            {
                putItem(item);
            }
        }
    }
}
