// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Base of every event a zone sends out; ObjectID is the object it is about.
    /// </summary>
    public class ObjectEvent
    {
        public uint ObjectID;

        public ObjectEvent()
        {
        }

        public ObjectEvent(uint objectID)
        {
            ObjectID = objectID;
        }
    }
}
