// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// Combat state of a unit, ordered: out of combat &lt; threshold &lt; PVE &lt; PVP.
    /// </summary>
    public enum BattleStatus : byte
    {
        None = 0,
        OutOfCombat = None,
        OUTOF_COMBAT = None,
        BattleNone = None,
        BattleStatus_PeaceMode = None,
        BS_free_fight = None,
        Idle = None,

        COMBAT = 1,
        War = COMBAT,

        PVE = 2,
        Combat = PVE,
        BS_in_battle = PVE,

        PVP = 3,
        AttkPlayer = PVP,

        BS_enter_battle = 4,
        AttackEnemy = 5,
        AttackNeutralMonster = 6,
    }
}
