// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// The event sent to clients when a unit is added.
    /// </summary>
    public class AddUnitEvent : ObjectEvent
    {
    }
}
