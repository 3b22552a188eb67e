using CommonAI.Zone;

namespace XmdsCommon.Message
{
    /// <summary>
    /// The client turned auto guard on or off.
    /// </summary>
    public class PlayerAutoGuardEventC2B : ObjectAction
    {
        public bool Flag;
    }

    /// <summary>
    /// The player asks to enter the cross server.
    /// </summary>
    public class PlayerEnterCrossServerRequestC2B : ObjectAction
    {
    }

    /// <summary>
    /// A dead player chose a testament.
    /// </summary>
    public class PlayerTestamentChangeEventAction : ObjectAction
    {
        public byte TestamentID;
    }

    /// <summary>
    /// The client finished playing a drama.
    /// </summary>
    public class PlayerDramaEndAction : ObjectAction
    {
        public string dramaId;
    }

    /// <summary>
    /// The player asks for the damage ranking on a monster.
    /// </summary>
    public class GetMonsterSufferDamageInfoC2B : ObjectAction
    {
        public uint MonsterID;
    }
}
