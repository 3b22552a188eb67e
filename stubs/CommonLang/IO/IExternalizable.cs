// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.IO
{
    /// <summary>
    /// An object that writes itself to an output stream and reads itself back in the same order.
    /// </summary>
    public interface IExternalizable
    {
        void ReadExternal(IInputStream input);
        void WriteExternal(IOutputStream output);
    }
}
