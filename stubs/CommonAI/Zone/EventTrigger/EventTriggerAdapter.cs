// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Zone.Instance;
using CommonLang;

namespace CommonAI.Zone.EventTrigger
{
    /// <summary>
    /// One editor event of a zone: its triggers, its actions, named attributes and a timer.
    /// </summary>
    public class EventTriggerAdapter : IEditorValueAdapter
    {
        public delegate void DisposedHandler(EventTriggerAdapter api);

        public event DisposedHandler OnDisposed;

        private readonly HashMap<string, object> mAttributes = new HashMap<string, object>();

        public readonly string Name;
        public readonly EventTriggerGroup Group;
        public readonly List<AbstractTrigger> Triggers = new List<AbstractTrigger>();
        public readonly List<AbstractAction> Actions = new List<AbstractAction>();

        /// <summary>
        /// Time passed since the event started or its timer was last reset.
        /// </summary>
        public int TimeTaskPassMS { get; private set; }

        public EventTriggerAdapter(EventTriggerGroup group, string name)
        {
            this.Group = group;
            this.Name = name;
        }

        public InstanceZone ZoneAPI
        {
            get { return Group.ZoneAPI; }
        }

        /// <summary>
        /// Hooks every trigger to the zone.
        /// </summary>
        public void Start(EventArguments args)
        {
            foreach (AbstractTrigger trigger in Triggers)
            {
                trigger.Listen(this, args);
            }
        }

        public void Update(int intervalMS)
        {
            TimeTaskPassMS += intervalMS;
        }

        public void ResetTimeTask()
        {
            TimeTaskPassMS = 0;
        }

        /// <summary>
        /// Runs every action with the arguments.
        /// </summary>
        public void TestAndDoAction(EventArguments args)
        {
            foreach (AbstractAction action in Actions)
            {
                action.DoAction(this, args);
            }
        }

        public void SetAttribute(string key, object value)
        {
            mAttributes.Put(key, value);
        }

        public object GetAttribute(string key)
        {
            return mAttributes.Get(key);
        }

        public void Dispose()
        {
            if (OnDisposed != null)
            {
                OnDisposed(this);
            }
            OnDisposed = null;
        }
    }
}
