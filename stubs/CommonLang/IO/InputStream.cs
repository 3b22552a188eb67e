// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CommonLang.IO
{
    /// <summary>
    /// Reads what OutputStream wrote (same layout, little-endian).
    /// </summary>
    public class InputStream : IInputStream
    {
        private readonly BinaryReader mReader;

        public InputStream(byte[] data) : this(new MemoryStream(data))
        {
        }

        public InputStream(Stream stream)
        {
            mReader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public Stream BaseStream
        {
            get { return mReader.BaseStream; }
        }

        public string GetUTF()
        {
            int length = GetVS32();
            if (length < 0)
            {
                return null;
            }
            return Encoding.UTF8.GetString(mReader.ReadBytes(length));
        }

        public byte GetU8()
        {
            return mReader.ReadByte();
        }

        public int GetS32()
        {
            return mReader.ReadInt32();
        }

        public int GetVS32()
        {
            uint v = 0;
            int shift = 0;
            byte b;
            do
            {
                b = mReader.ReadByte();
                v |= (uint)(b & 0x7F) << shift;
                shift += 7;
            }
            while ((b & 0x80) != 0);
            return (int)(v >> 1) ^ -(int)(v & 1);
        }

        public uint GetU32()
        {
            return mReader.ReadUInt32();
        }

        public long GetS64()
        {
            return mReader.ReadInt64();
        }

        public T GetEnum8<T>()
        {
            return (T)Enum.ToObject(typeof(T), GetU8());
        }

        public T GetExt<T>() where T : IExternalizable, new()
        {
            if (GetU8() == 0)
            {
                return default(T);
            }
            T value = new T();
            value.ReadExternal(this);
            return value;
        }

        public List<T> GetList<T>(Func<T> getItem)
        {
            int count = GetVS32();
            if (count < 0)
            {
                return null;
            }
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(getItem());
            }
            return list;
        }
    }
}
