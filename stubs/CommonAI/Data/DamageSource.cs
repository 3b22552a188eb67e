// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum DamageSource
    {
        Invalid = 0,
        DMG_SRC_NONE = Invalid,
        DS_PhysicalAttack = 1,
    }
}
