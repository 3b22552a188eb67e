// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// A guard's round view: units within LookRange are seen.
    /// </summary>
    public class ViewTriggerRoundBody
    {
        public float LookRange { get; private set; }

        public ViewTriggerRoundBody(float lookRange)
        {
            this.LookRange = lookRange;
        }

        public void SetLookRange(float range)
        {
            this.LookRange = range;
        }
    }
}
