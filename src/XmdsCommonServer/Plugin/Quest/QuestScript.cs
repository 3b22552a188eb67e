/*
 * Runs one player's quest logic inside a server scene. Init binds a quest ID to a player and
 * caches that player's scene and virtual. Start runs the subclass OnStart hook and then the
 * StartEvent subscribers. Dispose runs OnDispose, then the DisposeEvent subscribers, then clears
 * the cached references. Between Start and Dispose a script can spawn units that share the
 * player's AOI, move the player into or out of its own AOI, and end the quest through the scene's
 * quest adapter. Init must come first, because every helper reads Player or Zone.
 */
using System;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Units;
using CommonLang.Log;
using CommonLang;
using CommonLang.Vector;

namespace XmdsCommonServer.Plugin.Quest
{
    public abstract class QuestScript
    {
        protected static readonly Logger log = LoggerFactory.GetLogger("QuestScript");
        private string m_QuestID;
        private XmdsInstancePlayer m_Player;
        private XmdsServerScene m_Zone;
        private XmdsVirtual_Player m_Virtual;

        /// <summary>
        /// Backing delegate for DisposeEvent. Dispose invokes it after OnDispose, while QuestID,
        /// Player, Zone and Virtual are still set, so handlers can read them.
        /// </summary>
        private Action<QuestScript> mOnDispose;
        public event Action<QuestScript> DisposeEvent
        {
            add { mOnDispose += value; }
            remove { mOnDispose -= value; }
        }

        private Action<QuestScript> mOnStart;
        public event Action<QuestScript> StartEvent
        {
            add { mOnStart += value; }
            remove { mOnStart -= value; }
        }

		public XmdsServerScene Zone
		{
			get { return m_Zone; }
		}

		public string QuestID
		{
			get { return m_QuestID; }
		}

		public XmdsInstancePlayer Player
		{
			get { return m_Player; }
		}

		public XmdsVirtual_Player Virtual
		{
			get { return m_Virtual; }
		}

		/// <summary>
		/// Null when the player's AOI status is null or is not an XmdsPlayerAOI, for example after
		/// PlayerLeaveAOI.
		/// </summary>
		public XmdsPlayerAOI AOI
		{
			get { return Player.AoiStatus as XmdsPlayerAOI; }
		}

        /// <summary>
        /// Zone and Virtual are filled by as-casts, so either one is null if the player's parent is
        /// not an XmdsServerScene or its virtual is not an XmdsVirtual_Player.
        /// </summary>
        internal void Init(string questID, int questType, XmdsInstancePlayer player)
        {
            m_QuestID = questID;
            m_Player = player;
            m_Zone = player.Parent as XmdsServerScene;
            m_Virtual = player.Virtual as XmdsVirtual_Player;
        }

        /// <summary>
        /// The subclass hook and the subscribers run before the fields are nulled, so they can
        /// still use them. After Dispose, helpers that read Player or Zone must not be called.
        /// </summary>
        internal void Dispose()
        {
            OnDispose();
            if (mOnDispose != null)
            {
                mOnDispose(this);
            }
            
            m_QuestID = null;
            m_Player = null;
            m_Zone = null;
            m_Virtual = null;
        }

        internal void Start()
        {
            OnStart();
            if (mOnStart != null)
            {
                mOnStart(this);
            }
        }

        protected abstract void OnStart();
        protected abstract void OnDispose();

        /// <summary>
        /// The base handles no action and returns false. Subclasses override it and return true for
        /// the actions they handle.
        /// </summary>
        public virtual bool TryDoAction(ObjectAction act)
        {
            return false;
        }

        /// <summary>
        /// The reason is passed as the adapter's args. XmdsQuestAdapter forwards only the player
        /// UUID and the quest ID.
        /// </summary>
        public void QuestFailed(string reason = "")
        {
            Zone.QuestAdapter.DoDropQuest(Player.PlayerUUID, QuestID, reason);
        }

        public void QuestAccomplish(string reason = "")
        {
            Zone.QuestAdapter.DoCommitQuest(Player.PlayerUUID, QuestID, reason);
        }

        /// <summary>
        /// 当任务状态改变时调用
        /// </summary>
        public virtual void OnStatusChanged(string key,string value)
        {

        }

        /// <summary>
        /// Gives the player a new AOI object. Units spawned later with aoi set take it over, and
        /// the scene's IsVisibleAOI treats objects with the same AOI status as visible to each
        /// other, subject to its other checks.
        /// </summary>
        public void PlayerEnterAOI(bool can_see_me = false, bool can_see_other = false)
        {
            XmdsPlayerAOI aoi = new XmdsPlayerAOI(Player, can_see_me, can_see_other);
            Player.setAoiStatus(aoi);
        }

        /// <summary>
        /// Only the player's status is reset. Units spawned earlier keep the AOI status they were
        /// given.
        /// </summary>
        public void PlayerLeaveAOI()
        {
            Player.setAoiStatus(null);
        }

        /// <summary>
        /// Fills the array from the last index down, placing each unit at its own random point in
        /// the region. If the region is missing, the array still has count slots, all null, and any
        /// unit that fails to spawn also leaves a null slot. A negative count throws when the array
        /// is allocated.
        /// </summary>
        public InstanceUnit[] AddUnitsInRegion(string region_name, int unit_template_id, int count, int force, 
            bool aoi = true, string unit_name = null, int level = 0, string attack_to = null)
        {
            InstanceUnit[] units = new InstanceUnit[count];
            ZoneRegion region = Zone.GetEditFlag(region_name) as ZoneRegion;
            if (region != null)
            {
                for (int i = count - 1; i >= 0; --i)
                {
                    TVector2 pos = region.getRandomPos(Zone.RandomN);
                    InstanceUnit unit = AddUnit(pos, unit_template_id, force, aoi, unit_name, level, attack_to);
                    units[i] = unit;
                }
            }
            else
            {
                log.Error("Region not exist : " + region_name);
            }
            return units;
        }

        /// <summary>
        /// Unlike AddUnitsInRegion, this spawns at the region's own position instead of at a random
        /// point inside it.
        /// </summary>
        public InstanceUnit AddUnitInRegion(string region_name, int unit_template_id, int force, 
            bool aoi = true, string unit_name = null, int level = 0, string attack_to = null)
        {
            ZoneRegion region = Zone.GetEditFlag(region_name) as ZoneRegion;
            if (region != null)
            {
                return AddUnit(region.Pos, unit_template_id, force, aoi, unit_name, level, attack_to);
            }
            else
            {
                log.Error("Region not exist : " + region_name);
                return null;
            }
        }

        /// <summary>
        /// Force is cast to byte, so 300 becomes 44 and 256 becomes 0. The unit also gets a random
        /// facing from the scene's random source.
        /// </summary>
        public InstanceUnit AddUnit(IVector2 pos, int unit_template_id, int force, 
             bool aoi = true, string unit_name = null, int level = 0, string attack_to = null)
        {
            InstanceUnit unit = Zone.AddUnit(unit_template_id, "", (byte)force, level, pos.X, pos.Y, CMath.RandomAngle(Zone.RandomN));
            if (unit != null)
            {
                // The unit takes the AOI status the player has at this moment.
                if (aoi) unit.setAoiStatus(Player.AoiStatus);
                if (unit is InstanceGuard && attack_to != null)// 是警卫类型的单位就进行安设路点
                {
                    InstanceGuard guard = unit as InstanceGuard;
                    // An attack_to that names no way point leaves the guard without a way point
                    // from here, and nothing is logged.
                    ZoneWayPoint wp = Zone.GetEditFlag(attack_to) as ZoneWayPoint;
                    if (wp != null)
                    {
                        guard.attackTo(wp);
                    }
                }
            }
            else
            {
                log.Error("Create unit error : " + unit_template_id);
            }
            return unit;
        }
    }    
}
