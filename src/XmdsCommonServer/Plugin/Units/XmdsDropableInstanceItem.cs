/*
 * Implements a dropped item in an instance zone whose pickup permission depends on the DropItem
 * extension data in its sync info. IsPickable runs the base check first, then applies freeze time,
 * pick mode, owner authority and protection time in that order. GetBindPlayerId reads the bound
 * owner from the same extension data. For one template id, onUpdate replaces the base update with
 * its own timer loop, which hands the item to the nearest qualifying player and tells that player
 * to remove the drop.
 */
using CommonAI.Zone.Instance;
using CommonAI.Zone;
using CommonAI;
using CommonAI.ZoneClient;
using CommonLang.Vector;
using XmdsCommon.Message;
using CommonLang;
using CommonAI.Data;
using XmdsCommon;

namespace XmdsCommonServer.Plugin.Units
{
    public class XmdsDropableInstanceItem : InstanceItem
    {
        /// <summary>
        /// Template id that switches onUpdate to the automatic nearest-player pickup loop; every
        /// other template keeps the base update.
        /// </summary>
        private const int CANCAN_ID = 998;

        public XmdsDropableInstanceItem(InstanceZone zone, ItemTemplate item, string name, int force, InstanceUnit creater, string disPlayName)
            : base(zone, item, name, force, creater, disPlayName)
        {
        }

        public override bool IsPickable(InstanceUnit unit)//是否能拾取物品
        {
            // The base rules must pass first; any failure there, and any unit that is not an
            // XmdsInstancePlayer, ends at the final return false.
            if (base.IsPickable(unit))
            {
                // Drop data comes from the sync info generated for this unit's player UUID;
                // without DropItem data no further rule applies, so anyone who passed the base
                // check may pick up.
                DropItem ext = GenSyncItemInfo(false, unit.PlayerUUID).ExtData as DropItem;
                if (ext == null)
                {
                    return true;
                }


                // PassTimeMS counts time since the drop; until it reaches FreezeTime nobody, owner
                // included, can pick up.
                if (PassTimeMS < ext.FreezeTime)
                {
                    return false;
                }
                if (unit is XmdsInstancePlayer)
                {
                    XmdsInstancePlayer player = unit as XmdsInstancePlayer;
                    XmdsVirtual vir = player.Virtual as XmdsVirtual;
                    // Mode 1 defers to the player's CanPickDropableItem flag; mode 2 needs at
                    // least one free team-inventory slot and sends noSpace to the client
                    // otherwise, so each failed check sends a message; other modes skip both
                    // checks.
                    if (ext.Mode == 1)
                    {
                        if (!player.CanPickDropableItem)
                        {
                            return false;
                        }
                    }
                    else if (ext.Mode == 2)
                    {//团队分享
                        if (vir.GetTeamInventorySize() < 1)
                        {//包裹满了
                            vir.SendMsgToClient("noSpace");
                            return false;
                        }
                    }

                    // A player has authority when listed in PlayerUUID or equal to bindPlayerId;
                    // either match is enough.
                    bool hasAuthority = false;
                    if (ext.PlayerUUID != null)
                    {
                        for (int i = 0; i < ext.PlayerUUID.Count; i++)
                        {
                            if (player.PlayerUUID == ext.PlayerUUID[i])
                            {
                                hasAuthority = true;
                                break;
                            }
                        }
                    }
                    if (ext.bindPlayerId != null && ext.bindPlayerId == player.PlayerUUID)
                    {
                        hasAuthority = true;
                    }
                    if (hasAuthority)
                    {
                        return true;
                    }
                    else
                    {
                        // Players without authority wait out ProtectTime; with ProtectTime 30000 a
                        // non-owner is refused at PassTimeMS 29999 and allowed at 30000.
                        if (PassTimeMS >= ext.ProtectTime)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        public override string GetBindPlayerId()
        {
            // Returns null when the sync info carries no DropItem data.
            if (this.mSyncInfo.ExtData != null)
            {
                DropItem itemInfo = this.mSyncInfo.ExtData as DropItem;
                if (itemInfo != null)
                {
                    return itemInfo.bindPlayerId;
                }
            }
            return null;
        }

        protected override void onUpdate(bool slowRefresh)
        {
            if (Info.TemplateID != CANCAN_ID) {
                base.onUpdate(slowRefresh);
                return;
            }
            if (IsPaused)
            {
                return;
            }
            // Both timers advance by the zone's update interval each tick.
            if (mRemovedExpire != null && mRemovedExpire.Update(Parent.UpdateIntervalMS))
            {
                Parent.RemoveObject(this);
            }
            if (mViewTriggerTimer != null && mViewTriggerTimer.Update(Parent.UpdateIntervalMS))
            {
                // Picks the living player whose distance minus pickupRange is smallest and still
                // below BodySize; BodySize 2, distance 3 and pickupRange 1.5 give 1.5, which
                // qualifies.
                float min_len = float.MaxValue;
                InstanceUnit min = null;
                Parent.ForEachNearObjects(X, Y, mData.BodySize, delegate(InstanceUnit u, ref bool cancel)
                {
                    if (u.IsPlayer && u is XmdsInstancePlayer && !u.IsDead())
                    {
                        XmdsInstancePlayer player = u as XmdsInstancePlayer;
                        XmdsVirtual vir = player.Virtual as XmdsVirtual;
                        float len = MathVector.getDistance(u.X, u.Y, X, Y) - vir.MirrorProp.pickupRange;
                        if ((min_len > len) && len < mData.BodySize)
                        {
                            min_len = len;
                            min = u;
                        }
                    }
                });
                if (min != null)
                {
                    // The callback tells only the picking player to remove the drop, passing this
                    // item's ID and the picker's ID.
                    DirectPickItem(min, () =>
                    {
                        RemoveDropItemB2C noti = new RemoveDropItemB2C(ID, min.ID);
                        min.queueEvent(noti, false);
                    });
                }

            }
        }
    }
}
