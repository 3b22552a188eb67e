// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonLang.IO;

namespace CommonAI.Zone
{
    /// <summary>
    /// An event about the whole zone, sent to the game server.
    /// </summary>
    public class ZoneEvent : ObjectEvent, IExternalizable
    {
        public virtual void ReadExternal(IInputStream input)
        {
        }

        public virtual void WriteExternal(IOutputStream output)
        {
        }
    }
}
