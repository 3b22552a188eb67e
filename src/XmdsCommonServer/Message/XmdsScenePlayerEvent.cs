/*
 * Defines network messages that are each tagged with a fixed numeric message type and serialize
 * their own fields. Four of the messages extend PlayerEvent and write the base fields before their
 * own. BattleReportEventB2R extends ZoneEvent and skips the base call. In every class,
 * ReadExternal must read the same fields in the same order and with the same widths that
 * WriteExternal writes, or every later field would be misread. The eventName property is declared
 * in each class but is never written or read.
 */
using CommonLang.Log;
using CommonLang;
using CommonLang.IO.Attribute;
using System;
using CommonAI.Zone;
using CommonLang.IO;
using System.Collections.Generic;

namespace XmdsCommonServer.Message
{
    /// <summary>
    /// Carries a player id, an item type string, a quantity and a reason string.
    /// </summary>
    [MessageTypeAttribute(0x0F000009)]
    public class ConsumeItemEventB2R : PlayerEvent, MessagePlayerEventB2R
    {
        public string eventName { get; set; }
        public string playerId { get; set; }
        public string Type = null;
        public int Qty = 0;
        public string Reason = null;

        public ConsumeItemEventB2R()
        {
        }

        /// <summary>
        /// Fills every serialized field; eventName is left unset.
        /// </summary>
        public ConsumeItemEventB2R(string player, string type, int qty, string reason)
        {
            playerId = player;
            Type = type;
            Qty = qty;
            Reason = reason;
        }

        /// <summary>
        /// Field order on the wire is base fields, playerId, Type, Qty as a signed 32-bit value,
        /// then Reason.
        /// </summary>
        public override void WriteExternal(IOutputStream output)
        {
            base.WriteExternal(output);
            output.PutUTF(playerId);
            output.PutUTF(Type);
            output.PutS32(Qty);
            output.PutUTF(Reason);
        }

        public override void ReadExternal(IInputStream input)
        {
            base.ReadExternal(input);
            playerId = input.GetUTF();
            Type = input.GetUTF();
            Qty = input.GetS32();
            Reason = input.GetUTF();
        }
    }

    /// <summary>
    /// Carries a player id, a scene id and target X and Y, all three numbers as signed 32-bit
    /// values.
    /// </summary>
    [MessageTypeAttribute(0x0F000017)]
    public class TransUnitEventB2R : PlayerEvent, MessagePlayerEventB2R
    {
        public string eventName { get; set; }
        public string playerId { get; set; }
        public int SceneID = 0;
        public int TargetX = 0;
        public int TargetY = 0;

        /// <summary>
        /// ReadExternal comes before WriteExternal in this class, but both use the same field
        /// order.
        /// </summary>
        public override void ReadExternal(IInputStream input)
        {
            base.ReadExternal(input);
            playerId = input.GetUTF();
            SceneID = input.GetS32();
            TargetX = input.GetS32();
            TargetY = input.GetS32();
        }

        public override void WriteExternal(IOutputStream output)
        {
            base.WriteExternal(output);
            output.PutUTF(playerId);
            output.PutS32(SceneID);
            output.PutS32(TargetX);
            output.PutS32(TargetY);
        }
    }

    [MessageTypeAttribute(0x0F000021)]
    public class ShowRebirthDialogueB2R : PlayerEvent, MessagePlayerEventB2R
    {
        public string eventName { get; set; }
        public string playerId { get; set; }
        public string DeadUnitUUID = null;
	    public string SaverName = null;
	    public string SaverUUID = null;
	    public int HP = 0;
	    public int MP = 0;

        /// <summary>
        /// playerId is not part of the payload here. Only the dead unit's UUID, the saver's name
        /// and UUID, and HP and MP are sent.
        /// </summary>
        public override void WriteExternal(IOutputStream output)
        {
            base.WriteExternal(output);
            output.PutUTF(DeadUnitUUID);
            output.PutUTF(SaverName);
            output.PutUTF(SaverUUID);
            output.PutS32(HP);
            output.PutS32(MP);
        }

        public override void ReadExternal(IInputStream input)
        {
            base.ReadExternal(input);
            DeadUnitUUID = input.GetUTF();
            SaverName = input.GetUTF();
            SaverUUID = input.GetUTF();
            HP =  input.GetS32();
            MP = input.GetS32();
        }
    }

    [MessageTypeAttribute(0x0FFF0001)]
    public class TriggerSceneEventB2R : PlayerEvent, MessagePlayerEventB2R
    {
        public string playerId { get; set; }
        public string eventName { get; set; }
        public string EventID = null;

        /// <summary>
        /// Unlike the other player events, EventID comes before playerId on the wire, matching
        /// WriteExternal below.
        /// </summary>
        public override void ReadExternal(IInputStream input)
        {
            base.ReadExternal(input);
            EventID = input.GetUTF();
            playerId = input.GetUTF();
        }

        public override void WriteExternal(IOutputStream output)
        {
            base.WriteExternal(output);
            output.PutUTF(EventID);
            output.PutUTF(playerId);
        }
    }


    /// <summary>
    /// Zone-level event that sends an instance id followed by a list of per-unit report details.
    /// </summary>
    [MessageTypeAttribute(0x0FFF0002)]
    public class BattleReportEventB2R : ZoneEvent, MessageZoneEventB2R
    {
        public string eventName { get; set; }
        public string instanceId { get; set; }
        public List<UnitBattleReportDetail> data = null;
        /// <summary>
        /// The list is read with GetList, and each element is rebuilt through GetExt.
        /// </summary>
        public override void ReadExternal(IInputStream input)
        {
            instanceId = input.GetUTF();
            data = input.GetList(input.GetExt<UnitBattleReportDetail>);
        }

        public override void WriteExternal(IOutputStream output)
        {
            output.PutUTF(instanceId);
            output.PutList(data, output.PutExt);
        }
    }
}
