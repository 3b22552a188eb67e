// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonLang.IO
{
    public interface IInputStream
    {
        string GetUTF();
        byte GetU8();
        int GetS32();
        int GetVS32();
        uint GetU32();
        long GetS64();
        T GetEnum8<T>();
        T GetExt<T>() where T : IExternalizable, new();
        List<T> GetList<T>(Func<T> getItem);
    }
}
