// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;

namespace CommonAI.Zone.ZoneEditor.EventTrigger
{
    /// <summary>
    /// An editor value that names a unit of the event.
    /// </summary>
    public abstract class UnitValue
    {
        public abstract InstanceUnit GetValue(IEditorValueAdapter api, EventArguments args);

        /// <summary>
        /// The unit that set the trigger off.
        /// </summary>
        public class Trigging : UnitValue
        {
            public override InstanceUnit GetValue(IEditorValueAdapter api, EventArguments args)
            {
                return args.TriggingUnit;
            }

            public override string ToString()
            {
                return "触发单位";
            }
        }

        /// <summary>
        /// The unit added last.
        /// </summary>
        public class LastAdded : UnitValue
        {
            public override InstanceUnit GetValue(IEditorValueAdapter api, EventArguments args)
            {
                return args.LastAddedUnit;
            }

            public override string ToString()
            {
                return "最后添加的单位";
            }
        }

        /// <summary>
        /// The unit killed last.
        /// </summary>
        public class LastKilled : UnitValue
        {
            public override InstanceUnit GetValue(IEditorValueAdapter api, EventArguments args)
            {
                return args.LastKilledUnit;
            }

            public override string ToString()
            {
                return "最后死亡的单位";
            }
        }
    }
}
