/*
 * Tags scene classes with a template ID, and defines a per-player AOI status that sets visibility
 * and removes itself. The AOI always subscribes to the owner's death event, and subscribes to the
 * zone's quest-status event only when a quest id is given. Each exit trigger clears the owner's
 * AOI through setAoiStatus(null): owner death with DeadExit set, the quest sub-state becoming "1",
 * or no force-1 units left when isDestoryedOnMonsterDead is set. When the owner leaves, its death
 * handler is detached and Cleanup runs.
 */
using CommonLang;
using CommonAI.Zone.Helper;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using System;
using XmdsCommon.Plugin;
using CommonLang.Property;

namespace XmdsCommonServer.Plugin.Scene
{
    //  指定场景扩展
    [AttributeUsage(AttributeTargets.Class)]
    public class XmdsExtensionZoneAttribute : Attribute
    {
        /// <summary>
        /// Read by XmdsSceneFactory.Init, which maps this ID to the tagged scene type.
        /// </summary>
        readonly int tempateID;

        public XmdsExtensionZoneAttribute(int tempateID)
        {
            this.tempateID = tempateID;
        }

        public int TemplateID
        {
            get { return tempateID; }
        }
    }


    /*----------------------------------------------------------------------------------
     * Notice:玩家个人场景AOI设定,请勿在远程方面使用
    -----------------------------------------------------------------------------------*/
    public class XmdsPlayerAOI : ObjectAoiStatus
    {
        /// <summary>
        /// Both visibility flags are fixed at construction, since nothing else assigns them.
        /// </summary>
        private bool _canSeeMe = false;
        private bool _canSeeOther = false;
        private readonly InstancePlayer m_owner;
        /// <summary>
        /// Taken from player.Parent once, so Cleanup unsubscribes from and removes objects in the
        /// same zone the constructor subscribed to.
        /// </summary>
        private readonly InstanceZone m_zone;


        public InstancePlayer Owner
        {
            get { return m_owner; }
        }

        public override bool CanSeeMe
        {
            get { return _canSeeMe; }
        }

        public override bool CanSeeOther
        {
            get { return _canSeeOther; }
        }

        public override bool IsNeedNotifyClient
        {
            get { return true; }
        }

        /// <summary>
        /// Read when the owner dies, not at construction, so setting it later still takes effect.
        /// </summary>
        public bool DeadExit { get; set; }
        public string AoiName { get; set; }
        public bool isDestoryedOnMonsterDead { get; private set; }
        public string QuestId { get; private set; }


        public XmdsPlayerAOI(InstancePlayer player, bool can_see_me = false, bool can_see_other = false,
            bool isDestoryedOnMonsterDead = false, bool DeadExit = false, string QuestId = null)
        {
            m_owner = player;
            m_zone = player.Parent;
            _canSeeMe = can_see_me;
            _canSeeOther = can_see_other;
            this.isDestoryedOnMonsterDead = isDestoryedOnMonsterDead;
            this.DeadExit = DeadExit;
            this.QuestId = QuestId;
            //注册任务状态变更监听事件
            if (!string.IsNullOrEmpty(this.QuestId))
            {
                // Cleanup removes this handler under the same quest-id condition, so subscribe and
                // unsubscribe stay paired.
                m_zone.OnQuestStatusChanged += onQuestStatusChanged;
            }
            //注册玩家的死亡事件
            player.OnDead += new InstanceUnit.DeadHandler(onOwnerDead);
        }


        // 玩家死亡以后,玩家离开该ao
        private void onOwnerDead(InstanceUnit unit, InstanceUnit attacker)
        {
            if (this.DeadExit)
            {
                // Clearing the AOI status takes the unit out of this AOI.
                unit.setAoiStatus(null);
            }
        }

        //任务状态变更【假如最后一个任务完成了】
        private void onQuestStatusChanged(InstancePlayer owner, String quest, String key, String value)
        {
            // The zone raises this for every player and quest, so only the owner's own quest
            // passes.
            if (owner == m_owner & quest == QuestId)
            {
                // Example: key equal to Attribute_SubState with value "1" clears the AOI; value
                // "0" or any other key does nothing.
                if (key == XmdsQuestData.Attribute_SubState && value == "1")
                {
                    owner.setAoiStatus(null);
                }
            }
        }

        protected override void onObjectEnter(InstanceZoneObject zoneObject)
        {
            base.onObjectEnter(zoneObject);
        }

        protected override void onObjectLeave(InstanceZoneObject zoneObject)
        {
            base.onObjectLeave(zoneObject);
            // 玩家离开以后,清理剩余的对象
            if (zoneObject == m_owner)
            {
                (zoneObject as InstancePlayer).OnDead -= new InstanceUnit.DeadHandler(onOwnerDead);
                // Runs after the death handler is detached, so a later death cannot touch this
                // AOI.
                Cleanup();
            }

            // Checked for every leaving object, the owner included.
            if (isDestoryedOnMonsterDead)
            {
                // Example: when the last force-1 unit leaves, the count drops to 0 and the owner
                // is taken out of the AOI.
                if (GetUnitCountByForce(1) == 0)
                {
                    m_owner.setAoiStatus(null);
                }
            }
        }

        /*--------------------------------------------------------
         * Notice: 清理AOI空间玩家私有对象或其他的对象
        ----------------------------------------------------------*/
        public void Cleanup()
        {
            // The loop runs over a pooled list built from Objects, which is returned to the pool
            // when the using block ends.
            using (ListObjectPool<InstanceZoneObject>.AutoReleaseList objs = ListObjectPool<InstanceZoneObject>.AllocAutoRelease(Objects))
            {
                foreach (InstanceZoneObject zoneObject in objs)
                {
                    // The owner is skipped here, because it is the one leaving the AOI.
                    if (zoneObject == m_owner)
                        continue;

                    //假如AOI中还存在其他玩家的话，则将玩家移出
                  if(zoneObject is InstancePlayer)
                   {
                        (zoneObject as InstancePlayer).setAoiStatus(null);
                    }                   
                    else
                    {
                        // Non-player objects are removed from the zone outright by ID, not just
                        // moved out of the AOI.
                        m_zone.RemoveObjectByID(zoneObject.ID);
                    }
                }
            }

            //去掉任务的监听
            if (!string.IsNullOrEmpty(QuestId))
            {
                m_zone.OnQuestStatusChanged -= onQuestStatusChanged;
            }
        }
    }
}
