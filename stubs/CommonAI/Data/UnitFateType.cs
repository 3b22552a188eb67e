// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// Fate of a unit: five kinds 1..5; GLOBAL (0) matches every kind.
    /// </summary>
    public enum UnitFateType
    {
        Null = 0,
        Attack = 1,
        Defence = 2,
        HP = 3,
        Crit = 4,
        Dodge = 5,
        MAX = 6,
        Random = -1,
    }
}
