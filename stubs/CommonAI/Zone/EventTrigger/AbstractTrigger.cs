// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.EventTrigger
{
    /// <summary>
    /// An editor trigger: Listen hooks it to the zone; when its event happens it calls
    /// api.TestAndDoAction.
    /// </summary>
    public abstract class AbstractTrigger
    {
        public abstract void Listen(EventTriggerAdapter api, EventArguments args);
    }
}
