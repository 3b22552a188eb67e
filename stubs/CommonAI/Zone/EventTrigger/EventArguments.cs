// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.Instance;

namespace CommonAI.Zone.EventTrigger
{
    /// <summary>
    /// What a trigger passes to its actions: the units the event is about.
    /// </summary>
    public class EventArguments
    {
        public InstanceUnit TriggingUnit { get; set; }
        public InstanceUnit LastAddedUnit { get; set; }
        public InstanceUnit LastKilledUnit { get; set; }

        public EventArguments Clone()
        {
            return (EventArguments)MemberwiseClone();
        }
    }
}
