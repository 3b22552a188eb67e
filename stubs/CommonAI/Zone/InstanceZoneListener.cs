// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Receives what a zone sends out (events for the game server and clients).
    /// </summary>
    public interface InstanceZoneListener
    {
        void onEventHandler(ObjectEvent evt);
    }
}
