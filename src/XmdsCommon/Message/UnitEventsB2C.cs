using System.Collections.Generic;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using XmdsCommon.Plugin;

namespace XmdsCommon.Message
{
    /// <summary>
    /// A unit's new properties, from the game server, passed on to the client.
    /// </summary>
    public class XmdsUnitPropEventB2C : ObjectEvent
    {
        public XmdsUnitProp Props;
    }

    /// <summary>
    /// A unit's new base info, from the game server, passed on to the client.
    /// </summary>
    public class XmdsUnitBaseInfoEventB2C : ObjectEvent
    {
        public XmdsUnitBaseInfo Props;
    }

    /// <summary>
    /// A player's new avatar parts, from the game server, passed on to the client.
    /// </summary>
    public class PlayAvatarEventB2C : ObjectEvent
    {
        public List<XmdsAvatarInfo> AvatarList;
    }

    /// <summary>
    /// A monster's heir changed; null clears it.
    /// </summary>
    public class MonsterHeirInfoChangeEventB2C : ObjectEvent
    {
        public MonsterVisibleDataB2C.HeirInfo UnitHeirInfo;
    }

    /// <summary>
    /// A pet's base info changed.
    /// </summary>
    public class PetBaseInfoChangeEventB2C : ObjectEvent
    {
        public PetBaseInfo BaseInfo;
    }

    /// <summary>
    /// The player's testament (the choice made on death) changed.
    /// </summary>
    public class TestamentChangeEventB2C : ObjectEvent
    {
        public byte TestamentID;
    }

    /// <summary>
    /// The player's summons were cured at an NPC.
    /// </summary>
    public class NPCCureEventB2C : ObjectEvent
    {
    }

    /// <summary>
    /// A scene script asks clients to show a unit.
    /// </summary>
    public class ScriptAddUnitEventsB2C : ObjectEvent
    {
        public ScriptAddUnitEventsB2C(InstanceUnit unit)
            : base(unit.ID)
        {
        }
    }

    /// <summary>
    /// A scene script asks clients to remove a unit.
    /// </summary>
    public class ScriptRemoveUnitEventsB2C : ObjectEvent
    {
        public ScriptRemoveUnitEventsB2C(InstanceUnit unit)
            : base(unit.ID)
        {
        }
    }

    /// <summary>
    /// A dropped item (ObjectID) was picked up: clients remove it.
    /// </summary>
    public class RemoveDropItemB2C : ObjectEvent
    {
        public uint PickerObjID;

        public RemoveDropItemB2C(uint itemObjID, uint pickerObjID)
            : base(itemObjID)
        {
            PickerObjID = pickerObjID;
        }
    }
}
