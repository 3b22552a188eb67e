/*
 * Server-side model of a team inside an instance: member list, leader, a TeamFollow list of
 * members who auto-follow, and cached team fate values. createTeamVirtual must be used to build
 * one, since it creates mTeamFollow before changeLeader uses it. Players join the follow list
 * through acceptAutoFollow only when they are already members, and removeMember cancels following
 * before dropping them. Members are matched by PlayerUUID, while leader checks compare either the
 * object or the uuid.
 */
using System;
using System.Collections.Generic;
using CommonLang;
using CommonAI.Data;
using XmdsCommon.Message;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Units;

public class XmdsTeamVirtual
{
    private List<XmdsInstancePlayer> teamMembers = new List<XmdsInstancePlayer>();
    private XmdsInstancePlayer mTeamLeader;
    public XmdsInstancePlayer TeamLeader {
        get { return mTeamLeader; }
        set { mTeamLeader = value; }
    }

    public bool isTeamLeader(XmdsInstancePlayer player) {
        return mTeamLeader == player;
    }

    public bool isTeamLeader(string uuid) {
        if (mTeamLeader != null) {
            return mTeamLeader.PlayerUUID == uuid;
        }
        return false;
    }

    TeamFollow mTeamFollow;

    /// <summary>
    /// Cache slots indexed by fate type minus one, holding the last refresh time and the value for
    /// each.
    /// </summary>
    long[] mFateRefreshTime = new long[5];
    int[] mFateValue = new int[5];

    public static XmdsTeamVirtual createTeamVirtual(XmdsInstancePlayer leader)
    {
        XmdsTeamVirtual team = new XmdsTeamVirtual();
        team.mTeamFollow = new XmdsTeamVirtual.TeamFollow(team);
        team.changeLeader(leader, null);
        return team;
    }

    public void changeMemberAutoFollow()
    {
        mTeamFollow.changeMembersFollow(this);
    }

    public void addMember(XmdsInstancePlayer player)
    {
        if (teamMembers == null)
        {
            teamMembers= new List<XmdsInstancePlayer>();
        }
        if (!teamMembers.Contains(player))
        {
            // A different object with the same uuid is replaced, so the newest instance of a
            // player is kept.
            teamMembers.RemoveAll(e => e.PlayerUUID == player.PlayerUUID);
            teamMembers.Add(player);
        }
    }

    public void cancelAutoFollow(XmdsInstancePlayer player)
    {
        for (int i = 0; i < teamMembers.Count; i++)
        {
            if (teamMembers[i].PlayerUUID == player.PlayerUUID)
            {
                player.canFollowTeam = false;
                mTeamFollow.removeFollowMember(player);
                // doSomething is called only when the player is currently in StateFollowLeader;
                // other states are left as they are.
                if (player.CurrentState is StateFollowLeader)
                {
                    player.doSomething();
                }
                break;
            }
         }
   }

    public bool acceptAutoFollow(XmdsInstancePlayer player)
    {
        for (int i = 0; i < teamMembers.Count; i++)
        {
            if (teamMembers[i].PlayerUUID == player.PlayerUUID)
            {
                player.canFollowTeam = true;
                mTeamFollow.addFollowMember(player);
                return true;
            }
        }
        return false;
    }

     public void removeMember(XmdsInstancePlayer player)
     {
         for (int i = 0; i < teamMembers.Count; i++)
         {
             if (teamMembers[i].PlayerUUID == player.PlayerUUID)
             {
                 // Following is cancelled while the player is still in the list, since
                 // cancelAutoFollow only acts on listed members.
                 cancelAutoFollow(player);
                 teamMembers.RemoveAt(i);
                break;
            }
        }
     }

    public void changeLeader(XmdsInstancePlayer player, TeamDataEventR2B eventData)
    {
		// Passing the current leader again does nothing; player must be non-null because its uuid
		// is read here.
		if (TeamLeader == null || TeamLeader.PlayerUUID != player.PlayerUUID) {
			XmdsInstancePlayer oldLeader = TeamLeader;
			TeamLeader = player;
			if (TeamLeader != null) {
				TeamLeader.Leader = null;
				TeamLeader.canFollowTeam = false;
				// The new leader stops following anyone and is taken off the follow list, and its
				// client is told follow state 0.
				mTeamFollow.removeFollowMember(TeamLeader);

				if (TeamLeader.IsGuard) {
					// Inside this branch isGuard is always true, so auto battle is sent as 1.
					bool isGuard = TeamLeader.IsGuard;
					SetAutoBattleB2C data = new SetAutoBattleB2C();
					data.isAutoBattle = isGuard ? 1 : 0;
					TeamLeader.queueEvent(data);
				}
				SetAutoFollowB2C followData = new SetAutoFollowB2C();
				followData.stateFollow = 0;
				TeamLeader.queueEvent(followData);
			}

			// The old leader follows the new one only when eventData lists it as still a member;
			// an active guard is cancelled and auto battle is sent as off.
			if (oldLeader != null && eventData != null && eventData.ContainMem(oldLeader.PlayerUUID)) {
				oldLeader.Leader = TeamLeader;
				if (oldLeader.IsGuard) {
					oldLeader.cancelGuard();

					SetAutoBattleB2C data = new SetAutoBattleB2C();
					data.isAutoBattle = 0;
					oldLeader.queueEvent(data);
				}
			}
		}
    }

    public void notifyTeamerRide()
    {
        if (TeamLeader != null) {
            for (int i = 0; i < teamMembers.Count; i++) {
                XmdsInstancePlayer member = teamMembers[i];
                // Only following members who are neither mounted nor in a debuff state are sent a
                // summon-mount request.
                if (member != TeamLeader && member.canFollowTeam) {
                    XmdsVirtual memberVirtual = member.Virtual as XmdsVirtual;
                    if (!memberVirtual.IsMounted && !memberVirtual.IsInDebuffStatus()) {
                        PlayerSummonMountEventR2B msgInfo = new PlayerSummonMountEventR2B();
                        msgInfo.TimeMS = 0;
                        msgInfo.IsSummonMount = true;
                        member.VirtualPlayer.ReceiveMsgR2B(msgInfo);
                    }
                }
            }
        }
    }

    public int GetTeamFateValue(UnitFateType fateType)
    {
        if (fateType < UnitFateType.Attack || fateType > UnitFateType.Dodge)
        {
            return 0;
        }
        // The cache is rebuilt when more than 10 ms have passed since its last refresh.
        int fateIndex = (int)fateType - 1;
        if (mFateRefreshTime[fateIndex] + 10 < CUtils.localTimeMS)
        {
            mFateValue[fateIndex] = 0;
            for (int i = 0; i < teamMembers.Count; i++)
            {
                // The team value is the highest member value: pet talent additions of 3 and 7 give
                // 7.
                mFateValue[fateIndex] = Math.Max(mFateValue[fateIndex],teamMembers[i].Virtual.GetPetTalentAddition(fateType));
            }
            mFateRefreshTime[fateIndex] = CUtils.localTimeMS;
        }
        return mFateValue[fateIndex];
    }

    public List<XmdsInstancePlayer> GetTeamMembers() {
        return teamMembers;
    }

    public class TeamFollow
    {
        private XmdsTeamVirtual mTeamVirtual;
        private List<XmdsInstancePlayer> followMembers;

        public TeamFollow(XmdsTeamVirtual mTeamVirtual)
        {
            this.mTeamVirtual = mTeamVirtual;
            followMembers = new List<XmdsInstancePlayer>();
            
        }
        public void addFollowMember(XmdsInstancePlayer player)
        {
            bool alreadyFollowing = false;
            for (int i = 0; i < followMembers.Count; i++)
            {
                if (followMembers[i].PlayerUUID == player.PlayerUUID)
                {
                    alreadyFollowing = true;break;
                }

            }
            if (!alreadyFollowing)
            {
                followMembers.Add(player);
            }
        }

        public void removeFollowMember(XmdsInstancePlayer player)
        {
            followMembers.RemoveAll(e => e.PlayerUUID == player.PlayerUUID);
        }

        public void changeMembersFollow(XmdsTeamVirtual team)
        {
         // Each follower's FollowIndex is its position in the follow list.
         for (byte i = 0; i < followMembers.Count; i++)
            {
                XmdsInstancePlayer followPlayer = followMembers[i];
                followPlayer.FollowIndex = i;
                mTeamVirtual.TeamLeader = team.TeamLeader;
                followPlayer.Leader = team.TeamLeader;
                //如果是最新的队长不为空
                if (team.TeamLeader != null && followPlayer.Leader.Enable&& followPlayer.Parent == mTeamVirtual.TeamLeader.Parent)
                {
                    if (followPlayer.Enable && followPlayer.canFollowTeam)
                    {
                        followPlayer.moveToLeader();//如果可以就开始移动
                    }
                    else
                    {
                        // A follower that is disabled or no longer allows following has its Leader
                        // cleared.
                        followPlayer.Leader = null;
                    }
                }

            }
        }
    }
}
