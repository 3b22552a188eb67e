using CommonAI.Zone.Instance;

namespace XmdsCommonServer.Plugin.Scene
{
    /// <summary>
    /// The view a player has while a drama plays; it ends when the client reports the drama
    /// with this id finished.
    /// </summary>
    public class DarmaAOI : ObjectAoiStatus
    {
        public string darmaId { get; private set; }

        public DarmaAOI(string darmaId)
        {
            this.darmaId = darmaId;
        }
    }
}
