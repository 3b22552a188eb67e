namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Monster category, the Type column of Monster.xlsx; every value from BOSS up is a boss.
    /// </summary>
    public enum MonsterType : byte
    {
        REGULAR = 0,
        DUNGEON = 1,
        BOSS = 2,
    }
}
