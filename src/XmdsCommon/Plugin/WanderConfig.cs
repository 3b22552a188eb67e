namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Idle wandering of a monster; MaxHoldTimeMS above 0 turns it on.
    /// </summary>
    public class WanderConfig
    {
        public int MaxHoldTimeMS;
        public int MinHoldTimeMS;
        public int MaxMoveTimeMS;
        public int MinMoveTimeMS;
        public float WanderRange;
    }
}
