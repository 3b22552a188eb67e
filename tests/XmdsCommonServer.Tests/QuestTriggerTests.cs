using System.Collections.Generic;
using System.Linq;
using CommonAI.Zone;
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.Zone.ZoneEditor.EventTrigger;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Editor;
using XmdsCommonServer.Plugin.Quest;
using XmdsCommonServer.Plugin.Units;
using Xunit;

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// A script picked by quest id; found by the plug-in's scan at start.
    /// </summary>
    [QuestListen("i12-listen")]
    public class I12IdScript : QuestScript
    {
        /// <summary>
        /// These flags and the change list let a test see OnStart, OnDispose and each status update
        /// the adapter passes on.
        /// </summary>
        public bool Started, Disposed;
        public readonly List<string> Changes = new List<string>();
        protected override void OnStart() { Started = true; }
        protected override void OnDispose() { Disposed = true; }
        public override void OnStatusChanged(string key, string v) { Changes.Add(key + "=" + v); }
    }

    /// <summary>
    /// The cast number matches the "TaskType" status value "91201" that the typed-quest test sends.
    /// </summary>
    [QuestTypeListen((XmdsQuestData.TaskType)91201)]
    public class I12TypeScript : QuestScript
    {
        protected override void OnStart() { }
        protected override void OnDispose() { }
    }

    /// <summary>
    /// A battle function event the editor action can name.
    /// </summary>
    public class I12BattleEvent : BattleFunctionEvent
    {
        public const int ID = 912001;
        /// <summary>
        /// Static, so every instance shares one list; the battle-function test clears it before
        /// firing.
        /// </summary>
        public static readonly List<(XmdsVirtual, XmdsVirtual)> Runs = new List<(XmdsVirtual, XmdsVirtual)>();
        protected override int BaseEventID => ID;
        public override void OnTrigger(XmdsVirtual src, XmdsVirtual dst) { Runs.Add((src, dst)); }
    }

    /// <summary>
    /// Records what reached the actions of an editor event.
    /// </summary>
    public class I12Record : AbstractAction
    {
        /// <summary>
        /// Each run logs the triggering unit and the drama id that TriggingDramaID reads from the
        /// arguments.
        /// </summary>
        public readonly List<(InstanceUnit Unit, string Drama)> Runs = new List<(InstanceUnit, string)>();
        public override void DoAction(EventTriggerAdapter api, EventArguments args)
        {
            Runs.Add((args.TriggingUnit, new TriggingDramaID().GetValue(api, args)));
        }
    }

    public class QuestTriggerTests
    {
        /// <summary>
        /// The uuid given to every added player and to every adapter call.
        /// </summary>
        private const string Uuid = "player-1";

        /// <summary>
        /// An editor event of the scene with these triggers and actions, started as the engine does.
        /// </summary>
        private static EventTriggerAdapter AddEvent(Scene scene, string name, AbstractTrigger trigger, params AbstractAction[] actions)
        {
            EventTriggerAdapter api = scene.Zone.Events.AddEditEvent(name);
            // The trigger is optional. With null, the event fires only when a test calls
            // TestAndDoAction.
            if (trigger != null)
            {
                api.Triggers.Add(trigger);
            }
            api.Actions.AddRange(actions);
            // Starts the event as the engine does, which also starts its timer; the timer test
            // reads that timer through TimeTaskPassMS.
            api.Start(new EventArguments());
            return api;
        }

        private static void Status(Scene scene, string quest, string key, string value)
        {
            // Status updates go through the adapter in the same way the game server sends them,
            // keyed by uuid and quest id.
            scene.Zone.QuestAdapter.DoUpdateQuestStatus(Uuid, quest, key, value);
        }

        [Fact]
        public void QuestScriptIsCreatedOnInitOkAndReadyAndClearedOnCommitAndDrop()
        {
            var scene = Zone.NewScene();
            var player = (XmdsInstancePlayer)scene.AddPlayer(Uuid);
            var adapter = scene.Zone.QuestAdapter;
            Assert.IsType<XmdsQuestAdapter>(adapter);

            // Accepting alone creates no script. Setting InitOK to "1" creates and starts one,
            // bound to the player and the zone.
            adapter.DoAcceptQuest(Uuid, "i12-listen");
            Assert.Null(player.GetQuestScript("i12-listen"));
            Status(scene, "i12-listen", XmdsQuestData.Attribute_InitOK, "1");
            var script = Assert.IsType<I12IdScript>(player.GetQuestScript("i12-listen"));
            Assert.True(script.Started);
            Assert.Same(player, script.Player);
            Assert.Same(scene.Zone, script.Zone);
            // Once the script has started, status updates reach OnStatusChanged as key=value.
            Status(scene, "i12-listen", "Progress", "3");
            Assert.Equal(new[] { "Progress=3" }, script.Changes);
            // Committing disposes the script and removes it from the player.
            adapter.DoCommitQuest(Uuid, "i12-listen");
            Assert.True(script.Disposed);
            Assert.Null(player.GetQuestScript("i12-listen"));

            // By task type when no script names the quest; a quest with neither gets none.
            adapter.DoAcceptQuest(Uuid, "i12-typed");
            // TaskType is set before InitOK here, so the type script is chosen for a quest that no
            // script names by id.
            Status(scene, "i12-typed", "TaskType", "91201");
            Status(scene, "i12-typed", XmdsQuestData.Attribute_InitOK, "1");
            Assert.IsType<I12TypeScript>(player.GetQuestScript("i12-typed"));
            adapter.DoAcceptQuest(Uuid, "i12-plain");
            Status(scene, "i12-plain", XmdsQuestData.Attribute_InitOK, "1");
            Assert.Null(player.GetQuestScript("i12-plain"));
            adapter.DoDropQuest(Uuid, "i12-typed");
            Assert.Null(player.GetQuestScript("i12-typed"));

            // A player entering with quests held gets their scripts when the client is ready.
            var other = Zone.NewScene();
            var p2 = (XmdsInstancePlayer)other.AddPlayer(Uuid);
            other.Zone.QuestAdapter.DoAcceptQuest(Uuid, "i12-listen");
            Assert.Null(p2.GetQuestScript("i12-listen"));
            other.Zone.callback_OnPlayerReady(p2);
            Assert.IsType<I12IdScript>(p2.GetQuestScript("i12-listen"));
        }

        /// <summary>
        /// Builds a scene with region R1 centred at 50,50 with radius 5 and puts the player at x,y.
        /// It then accepts the quest with a SecretTransfer value, target scene 2002 and target
        /// point 30:40, and only sets InitOK after those values.
        /// </summary>
        private static Scene SecretScene(out XmdsInstancePlayer player, string quest, float x = 10, float y = 10, string transfer = "1:R1")
        {
            var scene = Zone.NewScene(d => d.Regions.Add(new RegionData { Name = "R1", X = 50, Y = 50, Radius = 5 }));
            player = (XmdsInstancePlayer)scene.AddPlayer(Uuid, x: x, y: y);
            scene.Zone.Update(100);
            scene.Zone.QuestAdapter.DoAcceptQuest(Uuid, quest);
            Status(scene, quest, "SecretTransfer", transfer);
            Status(scene, quest, "TargetSceneID", "2002");
            Status(scene, quest, "TargetScenePoint", "30:40");
            Status(scene, quest, XmdsQuestData.Attribute_InitOK, "1");
            return scene;
        }

        /// <summary>
        /// Moves the player out to 10,10 and then into R1 at 50,50, with a step after each, so each
        /// call is one fresh entry. The events it returns are all those the scene has gathered so
        /// far, so a later count of one means the later entries sent nothing.
        /// </summary>
        private static List<TransUnitEventB2R> Enter(Scene scene, XmdsInstancePlayer player)
        {
            player.setPos(10, 10);
            scene.Zone.Update(100);
            player.setPos(50, 50);
            scene.Zone.Update(100);
            return scene.Events.Of<TransUnitEventB2R>().ToList();
        }

        [Fact]
        public void SecretTransferSendsTheTransferToTheTargetPointOnRegionEntry()
        {
            var scene = SecretScene(out var player, "i12-secret");
            // A quest with a SecretTransfer gets a Quest_Simple script, unlike i12-plain, which
            // gets none.
            Assert.IsType<Quest_Simple>(player.GetQuestScript("i12-secret"));
            // The point "30:40" is split into TargetX 30 and TargetY 40, and the scene id 2002 is
            // passed through.
            var sent = Assert.Single(Enter(scene, player));
            Assert.Equal(Uuid, sent.playerId);
            Assert.Equal(2002, sent.SceneID);
            Assert.Equal(30, sent.TargetX);
            Assert.Equal(40, sent.TargetY);

            // A complete target sends nothing, nor does a dropped quest.
            Status(scene, "i12-secret", XmdsQuestData.Attribute_SubState, "1");
            // The count stays at one: a finished target sends nothing on entry.
            Assert.Single(Enter(scene, player));
            Status(scene, "i12-secret", XmdsQuestData.Attribute_SubState, "0");
            scene.Zone.QuestAdapter.DoDropQuest(Uuid, "i12-secret");
            Assert.Single(Enter(scene, player));
        }

        [Fact]
        public void SecretTransferIsNotHookedForAPlayerAlreadyInTheRegionOrAnotherScene()
        {
            // A player that starts inside R1 gets no script, so later entries send nothing.
            var scene = SecretScene(out var player, "i12-inside", 50, 50);
            Assert.Null(player.GetQuestScript("i12-inside"));
            Assert.Empty(Enter(scene, player));
            // With the transfer value "2:R1" no script is created either, and entering R1 sends
            // nothing.
            var elsewhere = SecretScene(out var p3, "i12-elsewhere", transfer: "2:R1");
            Assert.Null(p3.GetQuestScript("i12-elsewhere"));
            Assert.Empty(Enter(elsewhere, p3));

            // The script found by id keeps its own type and carries the hook.
            var listened = SecretScene(out var p2, "i12-listen");
            Assert.IsType<I12IdScript>(p2.GetQuestScript("i12-listen"));
            Assert.Single(Enter(listened, p2));
        }

        [Fact]
        public void DramaEndRunsTheActionsWithTheDramaIdUntilTheSceneClears()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer(Uuid);
            var record = new I12Record();
            AddEvent(scene, "drama", new DramaOverTrigger(), record);
            // A guard action does not fire DramaOverTrigger.
            player.doAction(new UnitGuardAction());
            Assert.Empty(record.Runs);
            // The drama end action fires the event, and the record sees the player as the
            // triggering unit and "d7" as the drama id.
            player.doAction(new PlayerDramaEndAction { dramaId = "d7" });
            Assert.Equal(new[] { ((InstanceUnit)player, "d7") }, record.Runs);

            // Once the zone is disposed, a further drama end reaches no action, so Runs stays at
            // one entry.
            scene.Zone.Dispose();
            player.doAction(new PlayerDramaEndAction { dramaId = "d8" });
            Assert.Single(record.Runs);
        }

        [Fact]
        public void EnteringCombatReadiesThePlayerThroughPlayerReady()
        {
            var scene = Zone.NewScene();
            var player = (XmdsInstancePlayer)scene.AddPlayer(Uuid);
            var monster = scene.AddMonster();
            var record = new I12Record();
            // The event fires on a combat state change, runs XmdsPlayerReady and then records. It
            // fires once for each unit that enters combat, each time with that unit as the
            // triggering unit.
            AddEvent(scene, "combat", new XmdsUnitCombatStateChanged(), new XmdsPlayerReady(), record);
            Assert.False(player.IsPlayerReady());
            // One hit puts both units in combat, and the player, which was not ready before, is
            // readied.
            scene.Hit(player, monster);
            Assert.True(player.IsPlayerReady());
            Assert.Contains(record.Runs, r => r.Unit == player);
            Assert.Contains(record.Runs, r => r.Unit == monster);
            Assert.DoesNotContain(record.Runs, r => r.Unit == null);
        }

        [Fact]
        public void PlayerActionsSendTransferSceneEventResetAndFloatTipOnlyForPlayers()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer(Uuid);
            var monster = scene.AddMonster();
            var api = AddEvent(scene, "player", null,
                new XmdsTransUnitEventAction { SceneID = 3003, X = 7, Y = 8 },
                new XmdsTriggerSceneEventtAction { EventID = "ev9" },
                new XmdsUnitResetAction(),
                new SendBattleFloatTipsEventAction { Type = (BattleFloatTipsType)2 });
            // HP is lowered to 100 so the reset action shows by restoring MaxHP.
            player.CurrentHP = 100;

            // With a monster as both the killed and the triggering unit, none of the player-only
            // actions sends anything.
            api.TestAndDoAction(new EventArguments { LastKilledUnit = monster, TriggingUnit = monster });
            scene.Zone.Update(100);
            Assert.Empty(scene.Events.Of<TransUnitEventB2R>());
            Assert.Empty(scene.Events.Of<TriggerSceneEventB2R>());
            Assert.Empty(scene.Events.Of<BattleFloatTipsEventB2C>());

            // With the player, the transfer and scene events carry its uuid, the reset restores
            // full HP, and one float tip of the given type is sent.
            api.TestAndDoAction(new EventArguments { LastKilledUnit = player, TriggingUnit = player });
            scene.Zone.Update(100);
            var trans = Assert.Single(scene.Events.Of<TransUnitEventB2R>());
            Assert.Equal((Uuid, 3003, 7, 8), (trans.playerId, trans.SceneID, trans.TargetX, trans.TargetY));
            var ev = Assert.Single(scene.Events.Of<TriggerSceneEventB2R>());
            Assert.Equal((Uuid, "ev9"), (ev.playerId, ev.EventID));
            Assert.Equal(player.MaxHP, player.CurrentHP);
            Assert.Equal((BattleFloatTipsType)2, Assert.Single(scene.Events.Of<BattleFloatTipsEventB2C>()).Type);
        }

        [Fact]
        public void BattleFunctionActionRunsTheEventOnAPlayer()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer(Uuid);
            var monster = scene.AddMonster();
            var action = new EventsBattleFunctionAction { EventID = I12BattleEvent.ID };
            // Pins the action's display text.
            Assert.Equal("Xmds扩展事件-触发单位触发特殊战斗事件", action.ToString());
            var api = AddEvent(scene, "bf", null, action);
            I12BattleEvent.Runs.Clear();
            // A monster as the triggering unit runs nothing. The player runs the event once, with
            // its own virtual as both source and target.
            api.TestAndDoAction(new EventArguments { TriggingUnit = monster });
            Assert.Empty(I12BattleEvent.Runs);
            api.TestAndDoAction(new EventArguments { TriggingUnit = player });
            Assert.Equal(new[] { (Scene.V(player), Scene.V(player)) }, I12BattleEvent.Runs);
        }

        [Fact]
        public void ScriptUnitActionsTellClientsToAddAndRemoveTheUnit()
        {
            var scene = Zone.NewScene();
            var monster = scene.AddMonster();
            var api = AddEvent(scene, "units", null, new ScriptUnitAddedAction(), new ScriptUnitRemovedAction());
            // With no added or killed unit the actions send nothing. The second call sends one add
            // event and one remove event, both naming the monster.
            api.TestAndDoAction(new EventArguments());
            api.TestAndDoAction(new EventArguments { LastAddedUnit = monster, LastKilledUnit = monster });
            scene.Zone.Update(100);
            Assert.Equal(monster.ID, Assert.Single(scene.Events.Of<ScriptAddUnitEventsB2C>()).ObjectID);
            Assert.Equal(monster.ID, Assert.Single(scene.Events.Of<ScriptRemoveUnitEventsB2C>()).ObjectID);
        }

        [Fact]
        public void ResetTriggerTimerRestartsTheNamedEventsTimer()
        {
            var scene = Zone.NewScene();
            var timed = AddEvent(scene, "timed", null);
            var reset = AddEvent(scene, "reset", null, new ResetTriggerTimerAction { TriggerName = "timed" });
            var stray = AddEvent(scene, "stray", null, new ResetTriggerTimerAction { TriggerName = "none" });
            // After one 500 ms step, the timed event's timer reads 500.
            scene.Zone.Update(500);
            Assert.Equal(500, timed.TimeTaskPassMS);
            // The stray action names no existing event; it runs before the real reset and must not
            // disturb it.
            stray.TestAndDoAction(new EventArguments());
            reset.TestAndDoAction(new EventArguments());
            // Only the named event restarts at 0; the reset event's own timer keeps its 500 ms.
            Assert.Equal(0, timed.TimeTaskPassMS);
            Assert.Equal(500, reset.TimeTaskPassMS);
        }

        [Fact]
        public void ShapeshiftingReplacesTheUnitAfterThePreAnimation()
        {
            var scene = Zone.NewScene();
            Zone.AddMonsterTemplate(1002, UnitInfo.UnitType.TYPE_MONSTER);
            var player = scene.AddPlayer(Uuid, x: 40, y: 40);
            var monster = (InstanceGuard)scene.AddMonster(x: 14, y: 11);
            // Sets HP to 40%: MaxHP * 2 / 5, so a MaxHP of 1000 gives 400. The new unit must show
            // the same percentage.
            monster.CurrentHP = monster.MaxHP * 2 / 5;
            // The guard chases the player, so the new unit can be checked for taking up the same
            // target.
            monster.followAndAttack(player, AttackReason.Default);
            var shape = AddEvent(scene, "shape", null, new UnitShapeshiftingAction
            {
                PreAnimationTimeSEC = new RealValue.VALUE { Value = 0.2f },
                PreAnimationName = "roar",
                ShapeshiftingTemplateID = 1002,
            });
            // A unit that is not a guard does not change shape.
            shape.TestAndDoAction(new EventArguments { TriggingUnit = player });
            Assert.IsNotType<InstanceUnit.ForceStateActionTime>(player.CurrentState);
            shape.TestAndDoAction(new EventArguments { TriggingUnit = monster });

            // Steps until the old unit leaves the zone, at most five times. After step 1 the guard
            // plays "roar", and the swap follows at step 2, once the 0.2 s pre-animation has run
            // for 200 ms.
            int steps = 0;
            while (scene.Zone.getUnit(monster.ID) != null && steps < 5)
            {
                scene.Zone.Update(100);
                if (++steps == 1)
                {
                    Assert.Equal("roar", Assert.IsType<InstanceUnit.ForceStateActionTime>(monster.CurrentState).ActionName);
                }
            }
            Assert.Equal(2, steps);
            var unit = Assert.Single(scene.Zone.AllUnits, u => u != player);
            Assert.Equal(1002, unit.Info.ID);
            // Name, force, level, position and facing carry over to the unit built from template
            // 1002.
            Assert.Equal((monster.Name, monster.Force, monster.Level, monster.X, monster.Y, monster.Direction), (unit.Name, unit.Force, unit.Level, unit.X, unit.Y, unit.Direction));
            Assert.Equal(40, (int)System.Math.Round(unit.CurrentHP_Pct));
            // One more step, and the new unit is following and attacking the player.
            scene.Zone.Update(100);
            Assert.Same(player, Assert.IsType<InstanceUnit.StateFollowAndAttack>(unit.CurrentState).TargetUnit);
        }
    }
}
