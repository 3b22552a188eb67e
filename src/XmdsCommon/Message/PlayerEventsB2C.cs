using System.Collections.Generic;
using CommonAI.Data;
using CommonAI.Zone;

namespace XmdsCommon.Message
{
    /// <summary>
    /// The player's PK level changed.
    /// </summary>
    public class PlayerPKLvChangeEventB2C : ObjectEvent
    {
        public PKLevel CurLv;
    }

    /// <summary>
    /// The player's PK value changed.
    /// </summary>
    public class PlayerPKValueChangeEventB2C : ObjectEvent
    {
        public int CurPKValue;
    }

    /// <summary>
    /// The player's PK mode changed.
    /// </summary>
    public class PlayerPKModeChangeEventB2C : ObjectEvent
    {
        public PKMode CurPKMode;

        public PlayerPKModeChangeEventB2C(uint objID, PKMode mode)
            : base(objID)
        {
            CurPKMode = mode;
        }
    }

    /// <summary>
    /// The UUIDs of the player's team members.
    /// </summary>
    public class PlayerTeamIntoEventB2C : ObjectEvent
    {
        public List<string> Members;
    }

    /// <summary>
    /// Turns following the team leader on (1) or off (0) on the client.
    /// </summary>
    public class SetAutoFollowB2C : ObjectEvent
    {
        public int stateFollow;
    }

    /// <summary>
    /// Turns auto battle on (1) or off (0) on the client.
    /// </summary>
    public class SetAutoBattleB2C : ObjectEvent
    {
        public int isAutoBattle;
    }
}
