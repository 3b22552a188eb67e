// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum DamageType
    {
        None = 0,
        PHY = 1,
        MAGIC = 2,
        Cure = 3,
        OTHER = 4,
    }
}
