// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.EventTrigger;

namespace CommonAI.Zone.ZoneEditor.EventTrigger
{
    /// <summary>
    /// An editor value that gives a number.
    /// </summary>
    public abstract class RealValue
    {
        public abstract float GetValue(IEditorValueAdapter api, EventArguments args);

        /// <summary>
        /// A number typed in the editor.
        /// </summary>
        public class VALUE : RealValue
        {
            public float Value;

            public override float GetValue(IEditorValueAdapter api, EventArguments args)
            {
                return Value;
            }

            public override string ToString()
            {
                return Value.ToString();
            }
        }
    }
}
