namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Profession of a player unit; the value indexes the per-profession card config (0 = none / monster).
    /// </summary>
    public enum XmdsUnitPro
    {
        Warrior = 1,
        Taoist = 2,
        Magic = 3,
        PhysicsAttacker = 4,
    }
}
