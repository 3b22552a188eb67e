using System.Collections.Generic;

namespace XmdsCommon.Message
{
    /// <summary>
    /// Drop rules the game server attaches to a dropped item (the ExtData of its sync info).
    /// </summary>
    public class DropItem
    {
        /// <summary>
        /// Nobody may pick the item up before it has lain this many milliseconds.
        /// </summary>
        public int FreezeTime = 0;
        /// <summary>
        /// Until the item has lain this many milliseconds only its owners may pick it up.
        /// </summary>
        public int ProtectTime = 0;
        /// <summary>
        /// 1 goes into the picker's own bag, 2 into the team bag.
        /// </summary>
        public int Mode = 0;
        /// <summary>
        /// The players who own the item.
        /// </summary>
        public List<string> PlayerUUID = null;
        /// <summary>
        /// The player the item is bound to; also an owner.
        /// </summary>
        public string bindPlayerId = null;
    }
}
