// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonLang.IO;

namespace CommonAI.Zone
{
    /// <summary>
    /// An event about one player's unit, sent to the game server; the object id goes first.
    /// </summary>
    public class PlayerEvent : ObjectEvent, IExternalizable
    {
        public virtual void ReadExternal(IInputStream input)
        {
            ObjectID = input.GetU32();
        }

        public virtual void WriteExternal(IOutputStream output)
        {
            output.PutU32(ObjectID);
        }
    }
}
