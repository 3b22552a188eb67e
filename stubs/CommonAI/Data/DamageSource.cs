// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum DamageSource
    {
        Invalid = 0,
        DS_PhysicalAttack = 1,
    }
}
