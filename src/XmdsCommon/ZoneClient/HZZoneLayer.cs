using CommonAI.Zone.ZoneEditor;
using CommonAI.ZoneClient;

namespace XmdsCommon.ZoneClient
{
    /// <summary>
    /// The game's client zone layer; the server's bot layer builds on it.
    /// </summary>
    public class HZZoneLayer : ZoneLayer
    {
        public HZZoneLayer(EditorTemplates templates, ILayerClient client)
            : base(templates, client)
        {
        }
    }
}
