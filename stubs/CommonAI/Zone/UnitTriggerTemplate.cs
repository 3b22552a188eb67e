// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// A unit trigger template.
    /// </summary>
    public class UnitTriggerTemplate
    {
    }
}
