// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// Combat state of a unit, ordered: out of combat &lt; threshold &lt; PVE &lt; PVP.
    /// </summary>
    public enum BattleStatus : byte
    {
        None = 0,
        COMBAT = 1,
        PVE = 2,
        PVP = 3,
        BS_enter_battle = 4,
        AttackEnemy = 5,
        AttackNeutralMonster = 6,
    }
}
