// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.EventTrigger
{
    /// <summary>
    /// An editor action run when its event trigger fires.
    /// </summary>
    public abstract class AbstractAction
    {
        public abstract void DoAction(EventTriggerAdapter api, EventArguments args);
    }
}
