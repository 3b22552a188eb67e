// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Instance;
using CommonLang;

namespace CommonAI.Zone.EventTrigger
{
    /// <summary>
    /// The editor events of one zone, by name.
    /// </summary>
    public class EventTriggerGroup
    {
        private readonly HashMap<string, EventTriggerAdapter> mEvents = new HashMap<string, EventTriggerAdapter>();

        public readonly InstanceZone ZoneAPI;

        public EventTriggerGroup(InstanceZone zone)
        {
            this.ZoneAPI = zone;
        }

        public EventTriggerAdapter AddEditEvent(string name)
        {
            EventTriggerAdapter api = new EventTriggerAdapter(this, name);
            mEvents.Put(name, api);
            return api;
        }

        /// <summary>
        /// The event with this name, or null.
        /// </summary>
        public EventTriggerAdapter GetEditEvent(string name)
        {
            return name == null ? null : mEvents.Get(name);
        }

        public void Update(int intervalMS)
        {
            foreach (EventTriggerAdapter api in mEvents.Values)
            {
                api.Update(intervalMS);
            }
        }

        public void Dispose()
        {
            foreach (EventTriggerAdapter api in mEvents.Values)
            {
                api.Dispose();
            }
            mEvents.Clear();
        }
    }
}
