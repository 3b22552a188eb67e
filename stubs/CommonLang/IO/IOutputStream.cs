// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonLang.IO
{
    public interface IOutputStream
    {
        void PutUTF(string value);
        void PutU8(byte value);
        void PutS32(int value);
        void PutVS32(int value);
        void PutU32(uint value);
        void PutS64(long value);
        void PutEnum8<T>(T value);
        void PutExt(IExternalizable value);
        void PutList<T>(List<T> list, Action<T> putItem);
    }
}
