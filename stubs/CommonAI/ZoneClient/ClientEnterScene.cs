// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.ZoneEditor;

namespace CommonAI.ZoneClient
{
    /// <summary>
    /// The message that puts a client into a scene.
    /// </summary>
    public class ClientEnterScene
    {
        public SceneData Data;
    }
}
