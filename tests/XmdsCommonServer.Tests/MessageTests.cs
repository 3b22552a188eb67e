/*
 * Sends server messages to a player's virtual through ReceiveMsgR2B and checks two things: the
 * unit state that results, and the events the scene's listener collects. Each test builds a fresh
 * scene with Zone.NewScene and adds units. It then alternates between sending a message and
 * calling Flush, which clears the scene's event list and runs one 100 ms zone step. That makes the
 * events queued by the last message appear on their own. Skills and the pet template are
 * registered on Zone before any message names them. The last test needs no scene: it only
 * round-trips messages through OutputStream and InputStream.
 */
using System.Collections.Generic;
using System.Linq;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonLang.IO;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using Xunit;

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// Game-server messages handed to a player's virtual as the zone's host does, and the events
    /// the plug-in sends back through the zone's listener.
    /// </summary>
    public class MessageTests
    {
        /// <summary>
        /// Skill template id used by the skill and pet tests; each registers it with Zone.AddSkill
        /// before sending an order that names it.
        /// </summary>
        private const int SkillID = 9999902;

        /// <summary>
        /// Builds the GameSkill that a skill order carries. The type defaults to Active; the Reset
        /// order passes BaseSkill for the default script.
        /// </summary>
        private static GameSkill Skill(int id, int level, XmdsSkillType type = XmdsSkillType.Active) => new GameSkill(id) { SkillLevel = level, SkillType = type };

        /// <summary>
        /// Runs one zone step, so what was queued reaches the listener.
        /// </summary>
        private static List<ObjectEvent> Flush(Scene scene)
        {
            // Clearing first means the returned list holds only what this step produced, so
            // Assert.Single and Assert.Empty do not count events left over from earlier steps.
            scene.Events.All.Clear();
            scene.Zone.Update(100);
            // The returned list is the scene's own list, so the next Flush empties it. A caller
            // that keeps events across steps copies them out, as the save test does with new List
            // and AddRange.
            return scene.Events.All;
        }

        /// <summary>
        /// Writes the message with PutExt and reads it back with GetExt into a new instance. A
        /// field that the writer and reader handle differently, or in a different order, then shows
        /// up as a mismatch in the caller's assertions.
        /// </summary>
        private static T Read<T>(IExternalizable sent) where T : IExternalizable, new()
        {
            var output = new OutputStream();
            output.PutExt(sent);
            return new InputStream(output.ToArray()).GetExt<T>();
        }

        [Fact]
        public void NullAndUnknownMessagesChangeNothing()
        {
            var scene = Zone.NewScene();
            var v = Scene.V(scene.AddPlayer());
            // Flushes once so the events from adding the player are gone before the empty check.
            Flush(scene);
            // Neither null nor a string that is no message may throw or queue anything; the Flush
            // below must come back empty.
            v.ReceiveMsgR2B(null);
            v.ReceiveMsgR2B("not a message");
            Assert.Empty(Flush(scene));
        }

        [Fact]
        public void PropertyPushRefreshesTheUnitAndHPOrdersHealOrCure()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var v = Scene.V(player);

            // A property push replaces the unit's properties. MaxHP follows BaseMaxHP at once, and
            // the battle-property event carrying the new value is sent on the next step.
            v.ReceiveMsgR2B(new XmdsUnitPropEventB2C { Props = new XmdsUnitProp { BaseMaxHP = 9000, BaseAttack = 100 } });
            Assert.Equal(9000, player.MaxHP);
            Assert.Equal(9000, Flush(scene).OfType<PlayerBattlePropChangeEventB2C>().Last().MaxHP);

            // Takes HP from 9000 to 4000 so the heal orders have room; the plain order of 1000
            // below then brings it to 5000.
            v.AddHP(-5000, null, false);
            v.ReceiveMsgR2B(new PropertyChangeEventR2B { ChangeType = PropertyChangeEventR2B.PropertyChangeType.HP, ChangeValue = 1000 });
            Assert.Equal(5000, player.CurrentHP);
            // A 0.2 potion bonus turns 1000 into 1200; a percent order is in ten-thousandths of MaxHP.
            v.mProp.ServerData.BaseInfo.potionAddition = 0.2f;
            v.ReceiveMsgR2B(new PropertyChangeEventR2B { ChangeType = PropertyChangeEventR2B.PropertyChangeType.HP, ChangeValue = 1000 });
            Assert.Equal(6200, player.CurrentHP);
            v.mProp.ServerData.BaseInfo.potionAddition = 0;
            // With the bonus back at zero, the percent order gives 9000 × 1000 / 10000 = 900, so
            // HP goes from 6200 to 7100.
            v.ReceiveMsgR2B(new PropertyChangeEventR2B { ChangeType = PropertyChangeEventR2B.PropertyChangeType.HP, ChangeValueType = PropertyChangeEventR2B.ValueType.Percent, ChangeValue = 1000 });
            Assert.Equal(7100, player.CurrentHP);

            // Flushes so the cure event below is counted on its own.
            Flush(scene);
            // An NPC order is a full cure: HP rises to MaxHP and one NPCCureEventB2C goes to the
            // client.
            v.ReceiveMsgR2B(new PropertyChangeEventR2B { ChangeType = PropertyChangeEventR2B.PropertyChangeType.NPC });
            Assert.Equal(player.MaxHP, player.CurrentHP);
            Assert.Single(Flush(scene).OfType<NPCCureEventB2C>());
            // Nothing to cure: the client is not told.
            v.ReceiveMsgR2B(new PropertyChangeEventR2B { ChangeType = PropertyChangeEventR2B.PropertyChangeType.NPC });
            Assert.Empty(Flush(scene).OfType<NPCCureEventB2C>());
        }

        [Fact]
        public void PKMessagesSetModeLevelAndValueAndTellTheClient()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var v = Scene.V(player);
            Flush(scene);

            // Each PK order updates the virtual and queues one matching client event that carries
            // the player's object id.
            v.ReceiveMsgR2B(new PlayerPKModeChangeEventR2B { CurPKMode = PKMode.All });
            Assert.Equal(PKMode.All, v.GetCurPKMode());
            var mode = Assert.Single(Flush(scene).OfType<PlayerPKModeChangeEventB2C>());
            Assert.Equal((PKMode.All, player.ID), (mode.CurPKMode, mode.ObjectID));

            v.ReceiveMsgR2B(new PlayerPKLevelChangeEventR2B { CurPKLv = PKLevel.YELLOW });
            Assert.Equal(PKLevel.YELLOW, v.GetCurPKLevel());
            Assert.Equal(PKLevel.YELLOW, Assert.Single(Flush(scene).OfType<PlayerPKLvChangeEventB2C>()).CurLv);

            // The value change is relative and never goes below zero.
            v.ReceiveMsgR2B(new PlayerPKValueChangeEventR2B { ChangeValue = 30 });
            v.ReceiveMsgR2B(new PlayerPKValueChangeEventR2B { ChangeValue = 20 });
            Assert.Equal(50, v.mProp.ServerData.UnitPKInfo.CurPKValue);
            Assert.Equal(50, Flush(scene).OfType<PlayerPKValueChangeEventB2C>().Last().CurPKValue);
            // 30 + 20 − 80 would be −30, so the value is held at 0. The level then reads NONE,
            // although it was set to YELLOW directly above.
            v.ReceiveMsgR2B(new PlayerPKValueChangeEventR2B { ChangeValue = -80 });
            Assert.Equal(0, v.mProp.ServerData.UnitPKInfo.CurPKValue);
            Assert.Equal(PKLevel.NONE, v.GetCurPKLevel());
        }

        [Fact]
        public void SkillMessagesAddReplaceRemoveAndResetSkills()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var v = Scene.V(player);
            // The template must be registered before the orders below name SkillID.
            Zone.AddSkill(SkillID, 5000);
            // Checks the unit's SkillStatus, so each order is seen taking effect on the unit
            // itself.
            bool Has(int id) => player.SkillStatus.Any(s => s.Data.ID == id);
            PlayerSkillChangeEventR2B Order(PlayerSkillChangeEventR2B.SkillOperate op, GameSkill skill) => new PlayerSkillChangeEventR2B { OperateID = op, SkillList = new List<GameSkill> { skill } };

            v.ReceiveMsgR2B(Order(PlayerSkillChangeEventR2B.SkillOperate.Add, Skill(SkillID, 1)));
            Assert.True(Has(SkillID));
            // Replace keeps the skill and changes its level from 1 to 3, which is read back
            // through the virtual's SkillHelper.
            v.ReceiveMsgR2B(Order(PlayerSkillChangeEventR2B.SkillOperate.Replace, Skill(SkillID, 3)));
            Assert.Equal(3, v.SkillHelper.GetGameSkill(SkillID).SkillLevel);
            v.ReceiveMsgR2B(Order(PlayerSkillChangeEventR2B.SkillOperate.Remove, Skill(SkillID, 3)));
            Assert.False(Has(SkillID));

            v.ReceiveMsgR2B(Order(PlayerSkillChangeEventR2B.SkillOperate.Add, Skill(SkillID, 1)));
            // Reset swaps the skill set for the list it carries. The SkillID skill added just
            // before is gone, and the default base skill named in the list is present.
            v.ReceiveMsgR2B(Order(PlayerSkillChangeEventR2B.SkillOperate.Reset, Skill(XmdsBattleSkill.DefaultSkillScriptID, 1, XmdsSkillType.BaseSkill)));
            Assert.False(Has(SkillID));
            Assert.True(Has(XmdsBattleSkill.DefaultSkillScriptID));
        }

        [Fact]
        public void PetMessagesSummonUpdateAndDismissThePet()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var v = (XmdsVirtual_Player)Scene.V(player);
            Zone.AddSkill(SkillID, 5000);
            // Adds the pet template only when the key is missing, so a template table that already
            // holds it is not given the same key twice.
            if (!Zone.Templates.Units.ContainsKey(XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID))
            {
                Zone.Templates.Units.Add(XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID, new UnitInfo { ID = XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID, Name = "Pet", UType = UnitInfo.UnitType.TYPE_Dynamic, MoveSpeedSEC = 5, BaseSkillID = new LaunchSkill { SkillID = XmdsBattleSkill.DefaultSkillScriptID }, Properties = new XmdsUnitProperties() });
            }
            var data = new PetData { BaseInfo = new PetBaseInfo { level = 5 }, UnitProp = new XmdsUnitProp { BaseMaxHP = 300 }, SkillInfo = new XmdsUnitSkillInfo(), PetConfig = new XmdsPetConifg { Mode = XmdsPetConifg.XmdsPetFollowMode.Guard } };

            // An Add order spawns the pet from the data. Its master is the player, its MaxHP comes
            // from UnitProp, and the data's MasterID is filled in with the player's id.
            v.ReceiveMsgR2B(new PetDataChangeEventR2B { OpType = PetDataChangeEventR2B.PetDataChangeType.Add, Data = data });
            var pet = (XmdsInstancePet)v.GetPetUnit();
            Assert.Same(player, pet.Master);
            Assert.Equal(300, pet.MaxHP);
            Assert.Equal(player.ID, data.BaseInfo.MasterID);

            Flush(scene);
            // A base-info update is echoed to the client as one PetBaseInfoChangeEventB2C with the
            // new level, 6.
            v.ReceiveMsgR2B(new PetBaseInfoChangeEventR2B { BaseInfo = new PetBaseInfo { level = 6 } });
            Assert.Equal(6, Assert.Single(Flush(scene).OfType<PetBaseInfoChangeEventB2C>()).BaseInfo.level);

            v.ReceiveMsgR2B(new PetFollowModeChangeEventR2B { mode = XmdsPetConifg.XmdsPetFollowMode.Follow });
            // The follow mode is read through reflection on the private field mCurFollowMode, so
            // renaming that field breaks this check.
            Assert.Equal(XmdsPetConifg.XmdsPetFollowMode.Follow, typeof(XmdsInstancePet).GetField("mCurFollowMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pet));

            // Pet skill orders reuse the player's SkillOperate values and change the pet's
            // SkillStatus.
            v.ReceiveMsgR2B(new PetSkillChangeEventR2B { OperateID = PlayerSkillChangeEventR2B.SkillOperate.Add, SkillList = new List<GameSkill> { Skill(SkillID, 1) } });
            Assert.Contains(pet.SkillStatus, s => s.Data.ID == SkillID);

            Scene.V(pet).AddHP(-200, null, false);
            // 300 − 200 leaves 100, and the inner order heals 50, giving 150. The inner order sets
            // only ChangeValue.
            v.ReceiveMsgR2B(new PetPropertyChangeEventR2B { Order = new PropertyChangeEventR2B { ChangeValue = 50 } });
            Assert.Equal(150, pet.CurrentHP);

            // Delete carries no data. It clears the virtual's pet and removes the unit from the
            // zone.
            v.ReceiveMsgR2B(new PetDataChangeEventR2B { OpType = PetDataChangeEventR2B.PetDataChangeType.Delete });
            Assert.Null(v.GetPetUnit());
            Assert.Null(scene.Zone.getUnit(pet.ID));
        }

        [Fact]
        public void TeamMessagesStoreTheListAndJoinAndLeaveTheTeam()
        {
            var scene = Zone.NewScene();
            var leader = (XmdsInstancePlayer)scene.AddPlayer("p1");
            var member = (XmdsInstancePlayer)scene.AddPlayer("p2", 1, 11, 10);
            var lv = Scene.V(leader);
            Flush(scene);

            // The uuid list only records membership: p2 is a member and p3 is not. The client gets
            // the list, in order, as one PlayerTeamIntoEventB2C.
            lv.ReceiveMsgR2B(new TeamInfoEventR2B { UUIDList = new List<string> { "p1", "p2" } });
            Assert.True(lv.IsTeamMember("p2"));
            Assert.False(lv.IsTeamMember("p3"));
            Assert.Equal(new[] { "p1", "p2" }, Assert.Single(Flush(scene).OfType<PlayerTeamIntoEventB2C>()).Members);

            // Both players receive the same team data. Afterwards they share one TeamVirtual led
            // by the leader, and followLeader = 1 sets the member's canFollowTeam.
            var team = new TeamDataEventR2B { LeaderId = "p1", TeamMembers = new List<TeamMemberEventR2B> { new TeamMemberEventR2B { uuid = "p1" }, new TeamMemberEventR2B { uuid = "p2", followLeader = 1 } } };
            lv.ReceiveMsgR2B(team);
            Scene.V(member).ReceiveMsgR2B(team);
            Assert.NotNull(leader.TeamVirtual);
            Assert.Same(leader.TeamVirtual, member.TeamVirtual);
            Assert.Same(leader, leader.TeamVirtual.TeamLeader);
            Assert.True(member.canFollowTeam);

            Flush(scene);
            // An empty leader id takes the member out of the team: its TeamVirtual and Leader are
            // cleared and auto-follow is switched off with stateFollow 0.
            Scene.V(member).ReceiveMsgR2B(new TeamDataEventR2B { LeaderId = "" });
            Assert.Null(member.TeamVirtual);
            Assert.Null(member.Leader);
            Assert.Equal(0, Assert.Single(Flush(scene).OfType<SetAutoFollowB2C>()).stateFollow);
        }

        [Fact]
        public void RebirthMountAndInventoryMessages()
        {
            var scene = Zone.NewScene(d => d.canRiding = true);
            var player = (InstancePlayer)scene.AddPlayer();
            var v = Scene.V(player);

            // The player inventory size sets both GetInventorySize and VirtualInventorySize. The
            // team size is kept separately, so the tuple reads 60, 60, 20.
            v.ReceiveMsgR2B(new SyncPlayerInventorySizeEventR2B { Size = 60 });
            v.ReceiveMsgR2B(new TeamInventorySizeChangeEventR2B { size = 20 });
            Assert.Equal((60, 60, 20), (v.GetInventorySize(), v.VirtualInventorySize, v.GetTeamInventorySize()));

            Flush(scene);
            // Summoning sets IsMounted and also sends one SummonMountEventB2R naming the player's
            // uuid.
            v.ReceiveMsgR2B(new PlayerSummonMountEventR2B { IsSummonMount = true });
            Assert.True(v.IsMounted);
            var mount = Assert.Single(Flush(scene).OfType<SummonMountEventB2R>());
            Assert.Equal(("player-1", true), (mount.playerId, mount.IsSummonMount));
            v.ReceiveMsgR2B(new PlayerSummonMountEventR2B { IsSummonMount = false });
            Assert.False(v.IsMounted);

            // A living player ignores a rebirth order.
            var callback = new ConsumeItemEventB2R("player-1", "reviveItem", 1, "rebirth");
            // The player is still at full HP, so unchanged HP shows the order was ignored.
            v.ReceiveMsgR2B(new PlayerRebirthEventR2B(1, callback) { HP = 100 });
            Assert.Equal(player.MaxHP, player.CurrentHP);

            player.kill(null);
            Flush(scene);
            // For a dead player the order revives with HP 100. The callback given in the order is
            // the very object queued after the step.
            v.ReceiveMsgR2B(new PlayerRebirthEventR2B(1, callback) { HP = 100, MP = 0 });
            Assert.False(player.IsDead());
            Assert.Equal(100, player.CurrentHP);
            Assert.Same(callback, Assert.Single(Flush(scene).OfType<ConsumeItemEventB2R>()));
        }

        [Fact]
        public void SaveOrderPicksTheDeadAllyAndShowsTheRebirthDialogue()
        {
            var scene = Zone.NewScene();
            var saver = scene.AddPlayer("saver");
            var dead = scene.AddPlayer("dead", 1, 11, 10);
            // Each call kills the dead player, sends a save order with SaveTime 300, and runs five
            // 100 ms steps, with midway run after the first. It returns every event of those
            // steps, so the 300 ms channel has time to finish.
            List<ObjectEvent> Save(System.Action midway)
            {
                dead.kill(null);
                Scene.V(saver).ReceiveMsgR2B(new PlayerSaveEventR2B { Saver = saver, Decedent = dead, SaveTime = 300 });
                var events = new List<ObjectEvent>(Flush(scene));
                midway?.Invoke();
                for (int i = 0; i < 4; i++)
                {
                    events.AddRange(Flush(scene));
                }
                return events;
            }

            // The dialogue is addressed to the dead player and names both players; the saver name
            // is taken from saver.Name.
            var dialogue = Assert.Single(Save(null).OfType<ShowRebirthDialogueB2R>());
            Assert.Equal(("dead", "dead", "saver", saver.Name), (dialogue.playerId, dialogue.DeadUnitUUID, dialogue.SaverUUID, dialogue.SaverName));
            // Revived by other means during the channel: the pick stops and nothing is sent.
            Assert.Empty(Save(() => dead.startRebirth(100, 0)).OfType<ShowRebirthDialogueB2R>());
        }

        [Fact]
        public void ClientEventsOfTheVirtualReachTheListener()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var v = Scene.V(player);
            Flush(scene);

            // HP and MP changes become BattleHintNumberB2C hints with the value negated. HP 40
            // gives (−40, state 0) and MP 7 gives (−7, state 7), both aimed at the player.
            v.SendHPChangeMessage(0, 40);
            v.SendMPChangeMessage(0, 7);
            v.SendMsgToClient("canNotRide");
            v.SendBattleFloatTipsEventB2C(new BattleFloatTipsEventB2C());
            var events = Flush(scene);
            var hints = events.OfType<BattleHintNumberB2C>().ToList();
            Assert.Equal(new[] { (-40, (byte)0), (-7, (byte)7) }, hints.Select(h => (h.Value, h.State)));
            Assert.All(hints, h => Assert.Equal(player.ID, h.TargetObjID));
            Assert.Equal("canNotRide", Assert.Single(events.OfType<ShowTipsEventB2C>()).Msg);
            Assert.Single(events.OfType<BattleFloatTipsEventB2C>());

            // A cross-server request from the player becomes one TransUnitEventB2R with the
            // player's uuid and SceneID −999.
            player.doAction(new PlayerEnterCrossServerRequestC2B());
            var trans = Assert.Single(Flush(scene).OfType<TransUnitEventB2R>());
            Assert.Equal(("player-1", -999), (trans.playerId, trans.SceneID));
        }

        [Fact]
        public void MessagesWithAWireFormReadBackEveryField()
        {
            // 1L << 40 and 1L << 33 lie past 32 bits, so a long field that is written or read as
            // an int fails here.
            var report = Read<BattleReportEventB2R>(new BattleReportEventB2R { instanceId = "z1", data = new List<UnitBattleReportDetail> { new UnitBattleReportDetail { ID = 3, PlayerUUID = "p", TemplateID = 4, Force = 2, TotalDamage = 1L << 40, TotalHealing = 9 } } });
            var d = Assert.Single(report.data);
            Assert.Equal(("z1", 3u, "p", 4, 2, 1L << 40, 9L), (report.instanceId, d.ID, d.PlayerUUID, d.TemplateID, d.Force, d.TotalDamage, d.TotalHealing));

            var trans = Read<TransUnitEventB2R>(new TransUnitEventB2R { ObjectID = 5, playerId = "p", SceneID = 7, TargetX = 8, TargetY = 9 });
            Assert.Equal((5u, "p", 7, 8, 9), (trans.ObjectID, trans.playerId, trans.SceneID, trans.TargetX, trans.TargetY));
            var trigger = Read<TriggerSceneEventB2R>(new TriggerSceneEventB2R { ObjectID = 5, playerId = "p", EventID = "e" });
            Assert.Equal((5u, "p", "e"), (trigger.ObjectID, trigger.playerId, trigger.EventID));
            var dialogue = Read<ShowRebirthDialogueB2R>(new ShowRebirthDialogueB2R { ObjectID = 5, DeadUnitUUID = "d", SaverName = "n", SaverUUID = "s", HP = 10, MP = 11 });
            Assert.Equal((5u, "d", "n", "s", 10, 11), (dialogue.ObjectID, dialogue.DeadUnitUUID, dialogue.SaverName, dialogue.SaverUUID, dialogue.HP, dialogue.MP));
            var mount = Read<SummonMountEventB2R>(new SummonMountEventB2R { ObjectID = 5, playerId = "p", IsSummonMount = true });
            Assert.Equal((5u, "p", true), (mount.ObjectID, mount.playerId, mount.IsSummonMount));

            // The rebirth order carries its nested callback, and MP = −1 checks that a negative
            // value comes back intact.
            var rebirth = Read<PlayerRebirthEventR2B>(new PlayerRebirthEventR2B(3, new ConsumeItemEventB2R("p", "t", 2, "r")) { ObjectID = 5, HP = 300, MP = -1 });
            Assert.Equal((5u, (byte)3, 300, -1), (rebirth.ObjectID, rebirth.type, rebirth.HP, rebirth.MP));
            Assert.Equal(("p", "t", 2, "r"), (rebirth.Callback.playerId, rebirth.Callback.Type, rebirth.Callback.Qty, rebirth.Callback.Reason));
            // Every GameSkill field gets a distinct value, so two fields swapped in the stream
            // show up as a mismatch.
            var skills = Read<PlayerSkillChangeEventR2B>(new PlayerSkillChangeEventR2B { OperateID = PlayerSkillChangeEventR2B.SkillOperate.Remove, SkillList = new List<GameSkill> { new GameSkill(6, XmdsSkillType.Passive, true) { SkillLevel = 2, SkillTimestampMS = 1L << 33, SkillCDDecreasePercent = 3, TalentSkillLevel1 = 4, TalentSkillLevel2 = 5, TalentSkillLevel3 = 6 } } });
            var s = Assert.Single(skills.SkillList);
            Assert.Equal((PlayerSkillChangeEventR2B.SkillOperate.Remove, 6, 2, XmdsSkillType.Passive, true, 1L << 33, 3, 4, 5, 6), (skills.OperateID, s.SkillID, s.SkillLevel, s.SkillType, s.AutoLaunch, s.SkillTimestampMS, s.SkillCDDecreasePercent, s.TalentSkillLevel1, s.TalentSkillLevel2, s.TalentSkillLevel3));
            Assert.Equal(64, Read<SyncPlayerInventorySizeEventR2B>(new SyncPlayerInventorySizeEventR2B { Size = 64 }).Size);
        }
    }
}
