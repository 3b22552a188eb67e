/*
 * Tests teams, the mountain-king alive table, dropped items, private player areas, and auto-guard
 * and mocking on XmdsInstancePlayer. Team builds the game server's team message from a leader ID
 * and (uuid, follow) pairs, and tests deliver it through ReceiveMsgR2B as the server would. Player
 * places players at y 10 with a chosen x, so distances can be set up. Drop attaches DropItem data
 * to a new item's sync info. Guarded starts a ready, auto-launching player guarding near a
 * monster. Scenes move with Zone.Update, and client-bound messages are read from scene.Events.
 */
using System.Collections.Generic;
using System.Linq;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Scene;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using Xunit;

namespace XmdsCommonServer.Tests
{
    public class TeamKingItemTests
    {
        private static TeamDataEventR2B Team(string leader, params (string uuid, int follow)[] members)
        {
            // A followLeader of 1 makes that member follow the leader; the leader itself is listed
            // with 0.
            return new TeamDataEventR2B { LeaderId = leader, TeamMembers = members.Select(m => new TeamMemberEventR2B { uuid = m.uuid, followLeader = m.follow }).ToList() };
        }

        private static XmdsInstancePlayer Player(Scene scene, string uuid, float x = 10)
        {
            // Only x varies between tests; y stays 10, so x alone sets the distance between units.
            return (XmdsInstancePlayer)scene.AddPlayer(uuid, 1, x, 10);
        }

        // ---- Teams ----

        [Fact]
        public void TeamDataFromTheGameServerMakesOneTeamWithAFollowingMember()
        {
            var scene = Zone.NewScene();
            var leader = Player(scene, "lead");
            var member = Player(scene, "mem", 11);
            // The message reaches only the leader's unit, yet the member joins the same team as
            // well.
            Scene.V(leader).ReceiveMsgR2B(Team("lead", ("lead", 0), ("mem", 1)));

            var team = leader.TeamVirtual;
            Assert.Same(team, member.TeamVirtual);
            Assert.True(team.isTeamLeader("lead"));
            // Members come back in the order the message lists them.
            Assert.Equal(new[] { leader, member }, team.GetTeamMembers());
            Assert.True(member.canFollowTeam);
            Assert.Same(leader, member.Leader);

            // The member's pet carries the fate; a teammate's damage reads the team's best.
            int petID = CommonAI.XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID;
            // Added only when missing, so the pet template is registered once even when several
            // tests run against the same templates.
            if (!Zone.Templates.Units.ContainsKey(petID))
            {
                Zone.Templates.Units.Add(petID, new UnitInfo { ID = petID, Name = "Pet", UType = UnitInfo.UnitType.TYPE_Dynamic, MoveSpeedSEC = 5, BaseSkillID = new LaunchSkill { SkillID = XmdsBattleSkill.DefaultSkillScriptID }, Properties = new XmdsUnitProperties() });
            }
            var prop = new XmdsUnitProp { fateType = UnitFateType.Attack, fateValue = 300 };
            // The member gets a pet whose properties carry an Attack fate of 300.
            Scene.V(member).ReceiveMsgR2B(new PetDataChangeEventR2B { OpType = PetDataChangeEventR2B.PetDataChangeType.Add, Data = new PetData { BaseInfo = new PetBaseInfo { level = 10 }, UnitProp = prop, SkillInfo = new XmdsUnitSkillInfo(), PetConfig = new XmdsPetConifg() } });
            // The leader reads the member's pet fate as the team's value for Attack.
            Assert.Equal(300, leader.GetTeamFateValue(UnitFateType.Attack));
        }

        [Fact]
        public void AMountingLeaderMountsItsFollowersAndANewLeaderIsFollowedByTheOld()
        {
            // Riding is allowed in this scene, which mounting needs.
            var scene = Zone.NewScene(d => d.canRiding = true);
            var leader = Player(scene, "lead");
            var member = Player(scene, "mem", 11);
            Scene.V(leader).ReceiveMsgR2B(Team("lead", ("lead", 0), ("mem", 1)));
            Scene.V(leader).ReceiveMsgR2B(new PlayerSummonMountEventR2B { IsSummonMount = true });
            // One update lets the mount take effect on the leader and on the member following it.
            scene.Zone.Update(100);
            Assert.True(Scene.V(leader).IsMounted);
            Assert.True(Scene.V(member).IsMounted);

            // New team data sent to the member's own unit makes it leader; the old leader now
            // follows it and stops being anyone's follower.
            Scene.V(member).ReceiveMsgR2B(Team("mem", ("lead", 1), ("mem", 0)));
            var team = member.TeamVirtual;
            Assert.Same(member, team.TeamLeader);
            Assert.Same(member, leader.Leader);
            Assert.True(leader.canFollowTeam);
            Assert.False(member.canFollowTeam);
            Assert.Null(member.Leader);
        }

        [Fact]
        public void TeamLeaderWithNoMemberHereStillHitsAFatedMonster()
        {
            var scene = Zone.NewScene();
            var leader = Player(scene, "lead");
            leader.PlayerReady();
            // The only listed member is not in this scene, so the team has no members here.
            Scene.V(leader).ReceiveMsgR2B(Team("lead", ("away", 1)));
            Assert.Empty(leader.TeamVirtual.GetTeamMembers());

            var monster = scene.AddMonster();
            ((XmdsUnitProperties)monster.Info.Properties).ServerData.Prop.fateType = UnitFateType.Defence;
            int hp = monster.CurrentHP;
            scene.Hit(leader, monster);
            Assert.True(monster.CurrentHP < hp);
        }

        [Fact]
        public void AReconnectedMemberReplacesItsOldSelfAndLeavingTakesItOut()
        {
            var scene = Zone.NewScene();
            var leader = Player(scene, "lead");
            var member = Player(scene, "mem", 11);
            Scene.V(leader).ReceiveMsgR2B(Team("lead", ("lead", 0), ("mem", 1)));
            var team = leader.TeamVirtual;

            scene.Zone.RemoveObject(member);
            // A new object with the same UUID stands for the reconnected member.
            var again = Player(scene, "mem", 11);
            // Resending the team data puts the new object in the old one's place.
            Scene.V(leader).ReceiveMsgR2B(Team("lead", ("lead", 0), ("mem", 1)));
            Assert.Equal(new[] { leader, again }, team.GetTeamMembers());

            // An empty LeaderId takes the member out of its team and turns its following off.
            Scene.V(again).ReceiveMsgR2B(new TeamDataEventR2B { LeaderId = "" });
            Assert.Equal(new[] { leader }, team.GetTeamMembers());
            Assert.Null(again.TeamVirtual);
            Assert.False(again.canFollowTeam);
            // The follow-off message reaches the client with stateFollow 0 after an update.
            scene.Zone.Update(10);
            Assert.Contains(scene.Events.Of<SetAutoFollowB2C>(), e => e.stateFollow == 0);

            // Removal matches by UUID: another object of the same player takes the listed one out.
            team.addMember(again);
            // A third object with UUID "mem" is passed in, and it still takes out the listed one.
            team.removeMember(Player(scene, "mem", 11));
            Assert.Equal(new[] { leader }, team.GetTeamMembers());
        }

        [Fact]
        public void AMemberFollowsItsLeaderAcrossTheMap()
        {
            var scene = Zone.NewScene();
            // The leader starts 30 units away from the member, at x 40 against x 10.
            var leader = Player(scene, "lead", 40);
            var member = Player(scene, "mem", 10);
            leader.PlayerReady();
            member.PlayerReady();
            Scene.V(leader).ReceiveMsgR2B(Team("lead", ("lead", 0), ("mem", 1)));
            for (int i = 0; i < 20; i++)
            {
                scene.Zone.Update(100);
            }
            Assert.IsType<StateFollowLeader>(member.CurrentState);
            // After 2000 ms the member is following and has moved beyond x 15.
            Assert.True(member.X > 15, "x " + member.X);
        }

        // ---- The mountain king ----

        [Fact]
        public void MountainKingsOfAGameServerAreAliveUntilARefreshNotice()
        {
            // Start-up loads the king list, which contains 1003.
            Zone.Start();
            // A game server name no other test uses, so entries kept by the module for other
            // servers don't mix in.
            const string gs = "i14-king-gs";
            var data = new SceneData { ID = 9001, TemplateID = 1, DefaultUnitLevel = 10, Properties = new XmdsSceneProperties() };
            var zone = Zone.Factory.CreateEditorScene(Zone.Templates, new Events(), data, new GSCreateAreaData(), gs);
            // Before Init for this server no king counts as alive.
            Assert.False(CYVATROMountainKingModule.IsKingAlive(zone, 1003));

            // Init makes the listed king 1003 alive for this server, while 1004 stays not alive.
            CYVATROMountainKingModule.Init(gs);
            Assert.True(CYVATROMountainKingModule.IsKingAlive(zone, 1003));
            Assert.False(CYVATROMountainKingModule.IsKingAlive(zone, 1004));

            var refresh = new List<CYVATROMountainKingModule.KingRefreshData> { new CYVATROMountainKingModule.KingRefreshData(1003, 600) };
            // A refresh value of 600 for 1003 makes the king count as not alive.
            CYVATROMountainKingModule.OnMonsterRefreshNotify(gs, refresh);
            Assert.False(CYVATROMountainKingModule.IsKingAlive(zone, 1003));

            // A second Init keeps the times; unknown servers and empty entries are skipped.
            CYVATROMountainKingModule.Init(gs);
            CYVATROMountainKingModule.OnMonsterRefreshNotify("i14-no-such-gs", refresh);
            CYVATROMountainKingModule.OnMonsterRefreshNotify(gs, new List<CYVATROMountainKingModule.KingRefreshData> { null });
            Assert.False(CYVATROMountainKingModule.IsKingAlive(zone, 1003));

            // A refresh value of 0 makes the king alive again.
            CYVATROMountainKingModule.OnMonsterRefreshNotify(gs, new List<CYVATROMountainKingModule.KingRefreshData> { new CYVATROMountainKingModule.KingRefreshData(1003, 0) });
            Assert.True(CYVATROMountainKingModule.IsKingAlive(zone, 1003));
        }

        // ---- Dropped items ----

        private static InstanceItem Drop(Scene scene, DropItem ext, XmdsItemProperties.XmdsItemType type = default(XmdsItemProperties.XmdsItemType))
        {
            // Template 500 is pickable; the item type decides how picking is handled, as the pet
            // case below shows.
            var template = new ItemTemplate { TemplateID = 500, Pickable = true, Properties = new XmdsItemProperties { ItemType = type } };
            var item = scene.Zone.AddItem(template, "drop", 10, 10, 0, 0, null, "Drop", 1);
            // The drop data is attached to the item's sync info after the item is added.
            item.GenSyncItemInfo(false, null).ExtData = ext;
            return item;
        }

        [Fact]
        public void ADropIsItsOwnersUntilProtectionEndsThenAnyoneWithRoomPicksIt()
        {
            var scene = Zone.NewScene();
            var owner = Player(scene, "owner");
            var other = Player(scene, "other");
            // Only other receives an inventory size, 5 slots.
            Scene.V(other).ReceiveMsgR2B(new SyncPlayerInventorySizeEventR2B { Size = 5 });
            var item = Drop(scene, new DropItem { Mode = 1, ProtectTime = 500, PlayerUUID = new List<string> { "owner" } });
            Assert.IsType<XmdsDropableInstanceItem>(item);
            Assert.Equal(1, item.mFrom);

            // Even the listed owner is refused here.
            Assert.False(item.IsPickable(owner));
            // Inside the 500 ms protection a pick by a player not on the list leaves the item in
            // the zone.
            other.doAction(new UnitPickObjectAction { PickableObjectID = item.ID });
            Assert.NotNull(scene.Zone.getObject<InstanceItem>(item.ID));
            // Once 500 ms have passed, the protection is over and other may pick the item.
            scene.Zone.Update(500);
            Assert.True(item.IsPickable(other));

            other.doAction(new UnitPickObjectAction { PickableObjectID = item.ID });
            // The update carries out the pick, removes the item and tells the client who picked
            // it.
            scene.Zone.Update(10);
            Assert.Null(scene.Zone.getObject<InstanceItem>(item.ID));
            var removed = Assert.Single(scene.Events.Of<RemoveDropItemB2C>());
            Assert.Equal(item.ID, removed.ObjectID);
            Assert.Equal(other.ID, removed.PickerObjID);
        }

        [Fact]
        public void ACanCanDropGoesToTheNearestPlayerAndAPetDropToWhoeverClicks()
        {
            var scene = Zone.NewScene();
            var near = Player(scene, "near", 10);
            Player(scene, "far", 10.8f);
            var template = new ItemTemplate { TemplateID = 998, Pickable = true, Properties = new XmdsItemProperties() };
            // The CanCan item lies at x 10.2: 0.2 from near and 0.6 from far.
            var cancan = scene.Zone.AddItem(template, "cancan", 10.2f, 10, 0, 0, null, "CanCan");
            scene.Zone.Update(500);
            // Within 500 ms it is picked up without any action, by the nearer player.
            Assert.Null(scene.Zone.getObject<InstanceItem>(cancan.ID));
            Assert.Equal(near.ID, Assert.Single(scene.Events.Of<RemoveDropItemB2C>()).PickerObjID);

            var pet = Drop(scene, new DropItem { ProtectTime = 60000, PlayerUUID = new List<string> { "far" } }, XmdsItemProperties.XmdsItemType.Pet);
            // A pet drop is taken at once by a player not on its 60000 ms protection list.
            near.doAction(new UnitPickObjectAction { PickableObjectID = pet.ID });
            Assert.Null(scene.Zone.getObject<InstanceItem>(pet.ID));
        }

        // ---- Player areas and auto-guard ----

        [Fact]
        public void APrivateAreaEndsWithItsDramaAndClearsWhatWasInIt()
        {
            var scene = Zone.NewScene();
            var player = Player(scene, "p");
            var guest = Player(scene, "g");
            var monster = scene.AddMonster();
            // A private area bound to quest or drama "d1" and shared by the two players and the
            // monster.
            var aoi = new XmdsPlayerAOI(player, QuestId: "d1");
            player.setAoiStatus(aoi);
            guest.setAoiStatus(aoi);
            monster.setAoiStatus(aoi);

            // Ending a different drama leaves the area in place.
            player.doAction(new PlayerDramaEndAction { dramaId = "d2" });
            Assert.Same(aoi, player.AoiStatus);
            // Ending "d1" takes both players out of the area but keeps them in the zone, while the
            // monster in the area is removed.
            player.doAction(new PlayerDramaEndAction { dramaId = "d1" });
            Assert.Null(player.AoiStatus);
            Assert.Null(guest.AoiStatus);
            Assert.NotNull(scene.Zone.getUnit(guest.ID));
            Assert.Null(scene.Zone.getUnit(monster.ID));

            // A drama-only area closes when its drama ends.
            player.setAoiStatus(new DarmaAOI("d3"));
            player.doAction(new PlayerDramaEndAction { dramaId = "d3" });
            Assert.Null(player.AoiStatus);
        }

        [Fact]
        public void APrivateAreaClosesOnItsQuestStepOnDeathOrWhenItsMonstersAreGone()
        {
            var scene = Zone.NewScene();
            var player = (XmdsInstancePlayer)scene.AddPlayer("p", 2);
            player.setAoiStatus(new XmdsPlayerAOI(player, QuestId: "q1"));
            // Sub-state "0" keeps the area open and "1" closes it.
            scene.Zone.QuestAdapter.DoUpdateQuestStatus("p", "q1", XmdsQuestData.Attribute_SubState, "0");
            Assert.NotNull(player.AoiStatus);
            scene.Zone.QuestAdapter.DoUpdateQuestStatus("p", "q1", XmdsQuestData.Attribute_SubState, "1");
            Assert.Null(player.AoiStatus);

            var monster = scene.AddMonster(force: 1);
            // This area closes once its monsters are gone, and removing the only monster closes
            // it.
            var aoi = new XmdsPlayerAOI(player, isDestoryedOnMonsterDead: true);
            player.setAoiStatus(aoi);
            monster.setAoiStatus(aoi);
            scene.Zone.RemoveObject(monster);
            Assert.Null(player.AoiStatus);

            // With DeadExit set, the player's death closes the area.
            player.setAoiStatus(new XmdsPlayerAOI(player, DeadExit: true));
            player.kill(null);
            Assert.Null(player.AoiStatus);
        }

        /// <summary>
        /// Sets the scene type, readies the player with auto-launch on its default skill and starts
        /// guarding; one update lets guarding begin.
        /// </summary>
        private static (Scene scene, XmdsInstancePlayer player, InstanceUnit monster) Guarded(SceneType type, float monsterX)
        {
            var scene = Zone.NewScene(d => d.sceneType = type);
            var player = Player(scene, "p");
            player.PlayerReady();
            player.DefaultSkillStatus().setAutoLaunch(true);
            var monster = scene.AddMonster(x: monsterX);
            player.doAction(new UnitGuardAction { guard = true, reason = "point" });
            scene.Zone.Update(100);
            return (scene, player, monster);
        }

        [Fact]
        public void AutoGuardFindsEnemiesWithinItsScenesRange()
        {
            // The monster is 25 away (35 − 10): a dungeon's guard range reaches it.
            var (dungeon, _, far) = Guarded(SceneType.DUNGEON, 35);
            Assert.Contains(dungeon.Events.Of<PlayerFocuseTargetEvent>(), e => e.TargetObjID == far.ID);
            // A default-type scene does not reach it at 25, so no target is focused.
            var (field, _, _) = Guarded(default(SceneType), 35);
            Assert.Empty(field.Events.Of<PlayerFocuseTargetEvent>());
        }

        [Fact]
        public void CancelGuardEndsGuardingAndItsAttacks()
        {
            // The monster is 2 away, in reach in any scene type.
            var (scene, player, monster) = Guarded(default(SceneType), 12);
            Assert.True(player.IsGuard);
            int launches = 0;
            player.OnLaunchSkill += (u, s) => launches++;
            scene.Zone.Update(1000);
            // While guarding, the player attacks on its own.
            Assert.True(launches > 0);

            player.cancelGuard();
            Assert.False(player.IsGuard);
            launches = 0;
            for (int i = 0; i < 10; i++)
            {
                // HP is topped up before each 500 ms step so the monster stays alive through the
                // 5000 ms.
                monster.AddHP(monster.MaxHP);
                scene.Zone.Update(500);
            }
            Assert.Equal(0, launches);
            Assert.False(monster.IsDead());
            // The last auto-battle message tells the client that auto-battle is off.
            Assert.Equal(0, scene.Events.Of<SetAutoBattleB2C>().Last().isAutoBattle);
        }

        [Fact]
        public void AMockedPlayerFinishesItsSkillAndIsMockedOnce()
        {
            var (scene, player, monster) = Guarded(default(SceneType), 12);
            player.launchSkill(player.DefaultSkillStatus(), new InstanceUnit.LaunchSkillParam(monster.ID));
            var skill = player.CurrentState;
            Assert.IsAssignableFrom<InstanceUnit.StateSkill>(skill);
            // Mocking during a skill keeps the current skill state instead of replacing it.
            player.setMocking(monster);
            Assert.Same(skill, player.CurrentState);

            // Cleared so only focus events from the mocking are counted.
            scene.Events.All.Clear();
            for (int i = 0; i < 5; i++)
            {
                scene.Zone.Update(100);
            }
            // Exactly one focus event in 500 ms: the target is taken once.
            Assert.Single(scene.Events.Of<PlayerFocuseTargetEvent>());

            // Against a big monster the mocked player stops within its range of the monster's body.
            var field = Zone.NewScene();
            var mocked = Player(field, "q");
            mocked.PlayerReady();
            var big = field.AddMonster(x: 30);
            // A body block of 6 on a monster 20 away from the player at x 10.
            big.BodyBlockSize = 6;
            mocked.setMocking(big);
            for (int i = 0; i < 40; i++)
            {
                field.Zone.Update(100);
            }
            // After 4000 ms the player stands between 5 and 11 units from the monster's centre.
            Assert.InRange(big.X - mocked.X, 5f, 11f);
        }
    }
}
