// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone.Attributes
{
    /// <summary>
    /// Names a zone event that editor triggers can listen to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Event | AttributeTargets.Method)]
    public class EventTriggerDescAttribute : Attribute
    {
        public readonly string Desc;

        public EventTriggerDescAttribute(string desc)
        {
            this.Desc = desc;
        }
    }
}
