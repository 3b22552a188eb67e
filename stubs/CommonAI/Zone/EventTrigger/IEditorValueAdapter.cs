// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.EventTrigger
{
    /// <summary>
    /// Where editor values read named attributes.
    /// </summary>
    public interface IEditorValueAdapter
    {
        object GetAttribute(string key);
    }
}
