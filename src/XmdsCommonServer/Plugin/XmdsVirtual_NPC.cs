/*
 * Builds the visible data that clients receive for a unit that otherwise runs as a monster. The
 * constructor turns on heir lookup in the inherited hate system, and GetPlayerUUID reports the
 * unit's numeric ID as text. Init looks up the NPC table by template ID and level and falls back
 * to the unit's own name and template ID when no row exists.
 */
using CommonAI;
using CommonAI.Data;
using CommonAI.ZoneClient;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using XmdsCommon.Plugin;
using XmdsCommon.Message;
using XmdsCommonServer;
using XmdsCommonServer.XLS.Data;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin;

namespace XmdsCommonServer.Plugin
{
    public class XmdsVirtual_NPC : XmdsVirtual_Monster
    {
        public XmdsVirtual_NPC(InstanceUnit unit)
            : base(unit)
        {
            mHateSystem.SetFindHeirs(true);
        }

        public override string GetPlayerUUID()
        {
            return mUnit.ID.ToString();
        }

        protected override void Init(bool pointLv)
        {
            MonsterVisibleDataB2C visInfo = new MonsterVisibleDataB2C();
            NPCData data = XmdsDataMgr.GetInstance().GetNPCData(mUnit.Info.ID, mUnit.Level);
            string displayName = mUnit.Name;
            if (data != null)
            {
 		 		displayName = data.Name;
                visInfo.Title = data.Title;
                visInfo.MonsterID = data.NpcID;
                visInfo.SenceType = "NpcList";
                // The table's level replaces the unit's level, so the level used for the lookup
                // can differ from the one the unit ends with.
                mUnit.Level = data.Level;
            }
            else
            {
                visInfo.MonsterID = mUnit.Info.ID;
            }
            visInfo.DisplayName = displayName;
            // Attack type, boss class, monster type and white quality are set for every NPC,
            // whether or not a table row was found.
            visInfo.AttackType = MonsterVisibleDataB2C.MonsterAttackType.AT_Melee;
            visInfo.Atype = MonsterVisibleDataB2C.MonsterAtype.BOSS;
            visInfo.MType = MonsterVisibleDataB2C.MonsterType.MONSTE;
            visInfo.Qcolor = MonsterVisibleDataB2C.MonsterQcolor.WHITE;
            mUnit.SetVisibleInfo(visInfo);
        }
    }
}
