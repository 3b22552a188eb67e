// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.EventTrigger;

namespace CommonAI.Zone.ZoneEditor.EventTrigger
{
    /// <summary>
    /// An editor value that gives a string.
    /// </summary>
    public abstract class StringValue
    {
        public abstract string GetValue(IEditorValueAdapter api, EventArguments args);
    }
}
