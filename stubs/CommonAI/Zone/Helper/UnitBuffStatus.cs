// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// A snapshot of one buff on a unit.
    /// </summary>
    public class UnitBuffStatus
    {
        public int BuffTemplateID;
        public int PassTimeMS;
        public int TotalTimeMS;

        public override string ToString()
        {
            return string.Format("buff {0} {1}/{2}ms", BuffTemplateID, PassTimeMS, TotalTimeMS);
        }
    }
}
