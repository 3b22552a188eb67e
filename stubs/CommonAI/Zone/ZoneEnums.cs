// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone
{
    /// <summary>
    /// Why a unit attacks.
    /// </summary>
    public enum AttackReason
    {
        Default,
        Normal,
        Magic,
        ActiveAttack,
        Pursuit,
        UAR_AUTOATTACK,
        UAR_QUEST,
        UAR_SKILL,
    }

    /// <summary>
    /// What a unit is doing, as shown to clients.
    /// </summary>
    public enum UnitActionStatus
    {
        Normal,
        Move,
        US_DEAD,
        Follow,
        FollowFind,
        AutoReady,
        FIGHT_MOVING,
        GUARD_MOVING,
        GUARD_USING_SKILL,
    }

    [Flags]
    public enum UnitActionSubStatus
    {
        ASS_STEAL = 1,
        ASS_CHASING = 2,
        ASS_FORCE_STOP = 4,
    }

    /// <summary>
    /// Kind of a summoned unit.
    /// </summary>
    public enum SummonType
    {
        TempPet,
        Cancel,
        ReleaseDebuff,
        BoomAndDebuff,
    }
}
