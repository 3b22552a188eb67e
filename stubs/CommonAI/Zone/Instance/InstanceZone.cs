// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Data;
using CommonAI.RTS.Manhattan;
using CommonAI.Zone.Helper;
using CommonLang;
using CommonLang.Log;
using CommonLang.Vector;

namespace CommonAI.Zone.Instance
{
    /// <summary>
    /// One running scene: the objects in it by id, its named flags, the update loop and the
    /// events sent out to the InstanceZoneListener.
    /// </summary>
    public class InstanceZone
    {
        public delegate void ObjectForEachAction<T>(T obj, ref bool cancel);
        public delegate void OnHandleObjectActionHandler(InstanceUnit unit, ObjectAction action);
        public delegate void QuestHandler(InstancePlayer player, string quest);
        public delegate void QuestStatusChangedHandler(InstancePlayer player, string quest, string key, string value);
        public delegate void PlayerReadyHandler(InstancePlayer player);

        private readonly TemplateManager mTemplates;
        private readonly InstanceZoneListener mListener;
        private readonly Random mRandom;
        private readonly Dictionary<uint, InstanceZoneObject> mObjects = new Dictionary<uint, InstanceZoneObject>();
        private readonly Dictionary<string, object> mFlags = new Dictionary<string, object>();
        private readonly List<ObjectEvent> mEvents = new List<ObjectEvent>();
        private IQuestAdapter mQuestAdapter;
        private uint mNextID;
        private int mUpdateCount;

        protected int mSceneID;
        protected int mKingID;
        protected string mBindGameSrvId;

        public event QuestHandler OnQuestAccepted;
        public event QuestHandler OnQuestCommitted;
        public event QuestHandler OnQuestDropped;
        public event QuestStatusChangedHandler OnQuestStatusChanged;
        public event PlayerReadyHandler OnPlayerReady;
        public event OnHandleObjectActionHandler OnHandleObjectAction;

        public InstanceZone(TemplateManager templates, InstanceZoneListener listener, int randomSeed = 0)
        {
            mTemplates = templates;
            mListener = listener;
            mRandom = new Random(randomSeed);
            UUID = Guid.NewGuid().ToString();
            UpdateIntervalMS = 33;
            Log = LoggerFactory.GetLogger(GetType().Name);
        }

        public string UUID { get; private set; }
        public TemplateManager Templates { get { return mTemplates; } }
        public Random RandomN { get { return mRandom; } }
        public Logger Log { get; private set; }
        public int UpdateIntervalMS { get; private set; }
        public AstarManhattan PathFinder { get; protected set; }

        public IQuestAdapter QuestAdapter
        {
            get
            {
                if (mQuestAdapter == null)
                {
                    mQuestAdapter = TemplateManager.Factory.CreateQuestAdapter(this);
                }
                return mQuestAdapter;
            }
        }

        public virtual int GetSceneID()
        {
            return mSceneID;
        }

        public string GetBindGameSrvID()
        {
            return mBindGameSrvId;
        }

        public IEnumerable<InstanceZoneObject> AllObjects
        {
            get { return new List<InstanceZoneObject>(mObjects.Values); }
        }

        public IEnumerable<InstanceUnit> AllUnits
        {
            get
            {
                List<InstanceUnit> list = new List<InstanceUnit>();
                foreach (InstanceZoneObject o in mObjects.Values)
                {
                    if (o is InstanceUnit)
                    {
                        list.Add(o as InstanceUnit);
                    }
                }
                return list;
            }
        }

        public IEnumerable<InstancePlayer> AllPlayers
        {
            get
            {
                List<InstancePlayer> list = new List<InstancePlayer>();
                foreach (InstanceZoneObject o in mObjects.Values)
                {
                    if (o is InstancePlayer)
                    {
                        list.Add(o as InstancePlayer);
                    }
                }
                return list;
            }
        }

        public int AllPlayersCount
        {
            get
            {
                int count = 0;
                foreach (InstanceZoneObject o in mObjects.Values)
                {
                    if (o is InstancePlayer)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        #region Adding and removing

        public InstanceUnit AddUnit(int templateID, string name, int force, int level, float x, float y, float direction, bool pointLv = false)
        {
            UnitInfo info = mTemplates.getUnit(templateID);
            if (info == null)
            {
                return null;
            }
            AddUnitEvent add = null;
            return AddUnit(info, name, force, level, x, y, direction, ref add, null, pointLv);
        }

        public InstanceUnit AddUnit(UnitInfo info, string name, int force, int level, float x, float y, float direction)
        {
            AddUnitEvent add = null;
            return AddUnit(info, name, force, level, x, y, direction, ref add, null);
        }

        public InstanceUnit AddUnit(UnitInfo info, string name, int force, int level, float x, float y, float direction, ref AddUnitEvent add, InstanceUnit summoner, bool pointLv = false)
        {
            return addUnit(info, null, name, force, force, level, x, y, direction, summoner, pointLv);
        }

        /// <summary>
        /// A player entering the scene: a unit of the player template bound to the player's UUID.
        /// </summary>
        public InstancePlayer AddPlayer(UnitInfo info, string playerUUID, string name, int force, int alliesForce, int level, float x, float y, float direction)
        {
            return addUnit(info, playerUUID, name, force, alliesForce, level, x, y, direction, null, false) as InstancePlayer;
        }

        /// <summary>
        /// factory CreateUnit, then the id, then the virtual (OnInit), the hate system and the skills.
        /// </summary>
        private InstanceUnit addUnit(UnitInfo info, string playerUUID, string name, int force, int alliesForce, int level, float x, float y, float direction, InstanceUnit summoner, bool pointLv)
        {
            InstanceUnit unit = TemplateManager.Factory.CreateUnit(this, info.Clone(), name, force, alliesForce, level);
            if (unit == null)
            {
                return null;
            }
            unit.setPos(x, y);
            unit.Direction = direction;
            if (playerUUID != null)
            {
                unit.PlayerUUID = playerUUID;
            }
            if (summoner != null && unit is InstancePet)
            {
                (unit as InstancePet).SummonerUnit = summoner;
                (unit as InstancePet).Master = summoner;
            }
            unit.ID = ++mNextID;
            mObjects.Add(unit.ID, unit);
            unit.initUnit(pointLv);
            unit.doAdded(pointLv);
            return unit;
        }

        /// <summary>
        /// A dropped item made by the factory and placed at (x, y).
        /// </summary>
        public InstanceItem AddItem(ItemTemplate item, string name, float x, float y, float direction, int force, InstanceUnit creater, string disPlayName, int from = 0)
        {
            InstanceItem obj = TemplateManager.Factory.CreateItem(this, item, name, force, creater, disPlayName, from);
            obj.setPos(x, y);
            obj.Direction = direction;
            obj.ID = ++mNextID;
            mObjects.Add(obj.ID, obj);
            obj.doAdded(false);
            return obj;
        }

        public void RemoveObject(InstanceZoneObject obj)
        {
            if (obj != null && mObjects.Remove(obj.ID))
            {
                obj.doRemoved();
            }
        }

        public void RemoveObjectByID(uint id)
        {
            RemoveObject(getObject<InstanceZoneObject>(id));
        }

        #endregion

        #region Lookup

        public T getObject<T>(uint id) where T : InstanceZoneObject
        {
            InstanceZoneObject o;
            mObjects.TryGetValue(id, out o);
            return o as T;
        }

        public InstanceUnit getUnit(uint id)
        {
            return getObject<InstanceUnit>(id);
        }

        public InstancePlayer getPlayerByUUID(string uuid)
        {
            foreach (InstanceZoneObject o in mObjects.Values)
            {
                InstancePlayer p = o as InstancePlayer;
                if (p != null && p.PlayerUUID == uuid)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a named flag of the scene (a ZoneRegion or ZoneWayPoint).
        /// </summary>
        public void AddFlag(string name, object flag)
        {
            mFlags[name] = flag;
        }

        public object getFlag(string name)
        {
            object flag;
            mFlags.TryGetValue(name, out flag);
            return flag;
        }

        public object GetEditFlag(string name)
        {
            return getFlag(name);
        }

        public T getFlagAs<T>(string name) where T : class
        {
            return getFlag(name) as T;
        }

        public void ForEachNearObjects<T>(float x, float y, ObjectForEachAction<T> action) where T : InstanceZoneObject
        {
            ForEachNearObjects<T>(x, y, float.MaxValue, action);
        }

        /// <summary>
        /// Calls action for each object of type T within r of (x, y) until it sets cancel.
        /// </summary>
        public void ForEachNearObjects<T>(float x, float y, float r, ObjectForEachAction<T> action) where T : InstanceZoneObject
        {
            bool cancel = false;
            foreach (InstanceZoneObject o in AllObjects)
            {
                T t = o as T;
                if (t != null && (r == float.MaxValue || CMath.includeRoundPoint(x, y, r, t.X, t.Y)))
                {
                    action(t, ref cancel);
                    if (cancel)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Adds to list each object of type T in aoi that select accepts for the round (x, y, r).
        /// </summary>
        public void getObjectsRoundRange<T>(Func<InstanceZoneObject, float, float, float, bool> select, float x, float y, float r, List<T> list, ObjectAoiStatus aoi) where T : InstanceZoneObject
        {
            foreach (InstanceZoneObject o in AllObjects)
            {
                T t = o as T;
                if (t != null && t.AoiStatus == aoi && select(t, x, y, r))
                {
                    list.Add(t);
                }
            }
        }

        /// <summary>
        /// True when the bodies of the two objects touch.
        /// </summary>
        public bool TouchObject2(InstanceZoneObject a, InstanceZoneObject b)
        {
            float ra = a is InstanceUnit ? (a as InstanceUnit).BodyBlockSize : 0;
            float rb = b is InstanceUnit ? (b as InstanceUnit).BodyBlockSize : 0;
            return CMath.intersectRound(a.X, a.Y, ra, b.X, b.Y, rb);
        }

        #endregion

        #region Rules the scene decides

        public virtual bool IsAttackable(InstanceUnit src, InstanceUnit target, SkillTemplate.CastTarget expectTarget, AttackReason reason, ITemplateData weapon)
        {
            return src.Force != target.Force;
        }

        public virtual bool IsTeammates(InstanceUnit src, InstanceUnit dst)
        {
            return src == dst;
        }

        public virtual bool IsVisibleAOI(InstanceZoneObject src, InstanceZoneObject dst)
        {
            return src.AoiStatus == dst.AoiStatus;
        }

        public virtual bool CheckAutoDropItem()
        {
            return true;
        }

        /// <summary>
        /// Told by a unit's virtual that the unit left combat.
        /// </summary>
        public virtual void cb_unitOutBattleCallBack(InstanceUnit unit)
        {
        }

        #endregion

        #region Update and events

        /// <summary>
        /// One step of the scene: each object's update, region entries, then the queued events
        /// go to the listener.
        /// </summary>
        public void Update(int intervalMS)
        {
            UpdateIntervalMS = intervalMS;
            // Every GlobalData.ZONE_UPDATE_SLOW-th update is a slow refresh.
            bool slowRefresh = ++mUpdateCount % GlobalData.ZONE_UPDATE_SLOW == 0;
            foreach (InstanceZoneObject o in AllObjects)
            {
                if (o.Enable)
                {
                    o.doUpdate(intervalMS, slowRefresh);
                }
            }
            foreach (object flag in mFlags.Values)
            {
                if (flag is ZoneRegion)
                {
                    (flag as ZoneRegion).Update();
                }
            }
            onUpdate(intervalMS);
            flushEvents();
        }

        /// <summary>
        /// The scene's own part of a step.
        /// </summary>
        protected virtual void onUpdate(int intervalMS)
        {
        }

        public void queueEvent(ObjectEvent evt)
        {
            mEvents.Add(evt);
        }

        private void flushEvents()
        {
            ObjectEvent[] events = mEvents.ToArray();
            mEvents.Clear();
            foreach (ObjectEvent evt in events)
            {
                if (mListener != null)
                {
                    mListener.onEventHandler(evt);
                }
            }
        }

        /// <summary>
        /// A client action sent to a unit of this scene.
        /// </summary>
        internal void callback_OnHandleObjectAction(InstanceUnit unit, ObjectAction action)
        {
            if (OnHandleObjectAction != null)
            {
                OnHandleObjectAction(unit, action);
            }
        }

        /// <summary>
        /// The host tells the zone that the player's client has loaded the scene.
        /// </summary>
        public void callback_OnPlayerReady(InstancePlayer player)
        {
            if (OnPlayerReady != null)
            {
                OnPlayerReady(player);
            }
        }

        #endregion

        #region Quests (reached through IQuestAdapter)

        internal void doQuestAccepted(string playerUUID, string quest)
        {
            InstancePlayer player = getPlayerByUUID(playerUUID);
            if (player != null)
            {
                QuestData qd = new QuestData(quest);
                qd.State = QuestState.QUEST_IN_PROGRESS;
                player.mQuests.Put(quest, qd);
                if (OnQuestAccepted != null)
                {
                    OnQuestAccepted(player, quest);
                }
            }
        }

        internal void doQuestCommitted(string playerUUID, string quest)
        {
            InstancePlayer player = getPlayerByUUID(playerUUID);
            if (player != null)
            {
                QuestData qd = player.GetQuest(quest);
                player.mQuests.Remove(quest);
                if (qd != null)
                {
                    player.callQuestCommitted(qd);
                }
                if (OnQuestCommitted != null)
                {
                    OnQuestCommitted(player, quest);
                }
            }
        }

        internal void doQuestDropped(string playerUUID, string quest)
        {
            InstancePlayer player = getPlayerByUUID(playerUUID);
            if (player != null)
            {
                player.mQuests.Remove(quest);
                if (OnQuestDropped != null)
                {
                    OnQuestDropped(player, quest);
                }
            }
        }

        internal void doQuestStatusChanged(string playerUUID, string quest, string key, string value)
        {
            InstancePlayer player = getPlayerByUUID(playerUUID);
            if (player != null)
            {
                QuestData qd = player.GetQuest(quest);
                if (qd != null)
                {
                    qd.Attributes.Put(key, value);
                }
                if (OnQuestStatusChanged != null)
                {
                    OnQuestStatusChanged(player, quest, key, value);
                }
            }
        }

        #endregion
    }
}
