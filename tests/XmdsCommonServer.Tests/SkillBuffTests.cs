/*
 * Tests how skills and buffs behave inside a live test zone. The areas covered are launching and
 * cooldown, which script each skill gets, the talent gate and its cost, cooldown reduction,
 * swapping and removing skills, buff stat changes and buff listeners, control buffs, regeneration
 * ticks, leaving combat, and PK decay. The two script classes plug a passive skill and a
 * MaxHP-raising buff into the engine. AddPlayer builds players whose skill list is the Default
 * base skill plus whatever the test passes. Time moves only through Zone.Update calls.
 * Client-bound messages are read back from scene.Events after such an update.
 */
using System.Collections.Generic;
using System.Linq;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using Xunit;

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// A passive script for the table's passive row 9999912 (found by the skill loader like any
    /// other script): a 10 s cooldown that the owner's CD reduction may shorten.
    /// </summary>
    public class TestPassiveSkill : UnitPassiveSkill
    {
        /// <summary>
        /// SkillID returns this constant, which is how GetPlayerSkillByIdExt finds the script again
        /// in the tests.
        /// </summary>
        public const int ID = 9999912;
        /// <summary>
        /// Holds whatever reduction the skill system pushes through SetDecreaseTotalTimeMS; the
        /// cooldown test reads it back as 2500 for a 2500 decrease on the 10000 ms total.
        /// </summary>
        private int mDecrease;
        /// <summary>
        /// Set only by OnDispose, so the swap test can see that removing the passive disposed this
        /// script.
        /// </summary>
        public bool Disposed;

        public override int SkillID => ID;
        public override int GetSkillValue(AbstractSkillType type) => 0;
        /// <summary>
        /// Base cooldown from which the reduction is computed: 10000 × 2500 / 10000 = 2500 ms.
        /// </summary>
        public override int GetCDTotalTime() => 10000;
        public override int GetDecreaseTotalTimeMS() => mDecrease;
        public override void SetDecreaseTotalTimeMS(int timeMS) => mDecrease = timeMS;
        protected override void OnDispose(XmdsVirtual owner) => Disposed = true;
    }

    /// <summary>
    /// A buff script that raises MaxHP while the buff lasts.
    /// </summary>
    public class MaxHPBuff : UnitBuff
    {
        /// <summary>
        /// Public and copied in CopyTo; with the default 1000 a 5000 MaxHP player reads 6000 while
        /// the buff lasts.
        /// </summary>
        public int Add = 1000;
        /// <summary>
        /// Handle returned by AddPropChangeOperation, kept so BuffEnd removes exactly the change
        /// this buff added.
        /// </summary>
        private int mOp;

        public override int GetAbilityID() => 0;

        public override void BuffBegin(XmdsVirtual hitter, XmdsVirtual attacker, InstanceUnit.BuffState state)
        {
            // The operation is created with this buff as its source and only takes effect once
            // added below.
            var op = hitter.CreatePropChangeOpertation(this);
            op.Type = XmdsVirtual.UnitAttributeType.MaxHP;
            op.Value = Add;
            mOp = hitter.AddPropChangeOperation(op);
        }

        public override void BuffEnd(XmdsVirtual hitter, InstanceUnit.BuffState state, bool replace)
        {
            // Undoes the MaxHP change; the buff test sees 6000 fall back to 5000 when the buff
            // times out.
            hitter.RemovePropChangeOperation(mOp);
        }

        /// <summary>
        /// base.CopyTo copies the common fields; Add is copied by hand, or a copy of a buff with a
        /// changed Add would fall back to 1000.
        /// </summary>
        public override void CopyTo(UnitBuff other)
        {
            base.CopyTo(other);
            ((MaxHPBuff)other).Add = Add;
        }
    }

    public class SkillBuffTests
    {
        /// <summary>
        /// Base skill every AddPlayer player gets first; monsters are expected to use it as their
        /// default skill too.
        /// </summary>
        private const int Default = 9999901;
        private const int Talent = 9999902; // TalentData 10 in SkillData.xlsx

        /// <summary>
        /// Fake talent pool: AddTalentValue adds, and UseTalentValue pays only when enough is left,
        /// so tests read Value to see what a cast cost, e.g. 25 − 10 = 15.
        /// </summary>
        private class Cache : IPlayerCache
        {
            public int Value;
            public void AddTalentValue(int value) => Value += value;
            public bool UseTalentValue(int value)
            {
                // An equal amount passes: a pool of 10 pays a cost of 10 and is left at 0, while 9
                // is refused and left untouched.
                if (Value < value)
                {
                    return false;
                }
                Value -= value;
                return true;
            }
            public int GetTalentValue() => Value;
            public int GetTalentLv() => 0;
            public bool Refresh(bool notify) => true;
        }

        /// <summary>
        /// Builds a player of the given profession from a clone of the default player template,
        /// with fresh PK and skill info whose list starts with Default and then the given skills.
        /// </summary>
        private static InstancePlayer AddPlayer(Scene scene, XmdsUnitPro pro, params GameSkill[] skills)
        {
            // Registered on every call with a 5000 ms cooldown, so every test using AddPlayer has
            // the talent skill; the 4000 ms cooldown test starts from this number.
            Zone.AddSkill(Talent, 5000);
            // Cloned so the edits below change only this player's copy and not the shared
            // template.
            var info = Zone.Templates.getUnit(XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID).Clone();
            var data = ((XmdsUnitProperties)info.Properties).ServerData;
            data.BaseInfo.ProType = pro;
            // A fresh PKInfo per player; the PK decay test reads it back from player.Info.
            data.UnitPKInfo = new PKInfo();
            data.Skills = new XmdsUnitSkillInfo();
            data.Skills.UnitSkills.Add(new GameSkill(Default, XmdsSkillType.BaseSkill));
            data.Skills.UnitSkills.AddRange(skills);
            return scene.Zone.AddPlayer(info, "p-" + pro, "p", 1, 1, 10, 10, 10, 0);
        }

        /// <summary>
        /// Minimal template with empty XMDS properties; a given script may rewrite the template
        /// through the ref argument, so the returned value is read after that call.
        /// </summary>
        private static BuffTemplate Buff(int id, int lifeMS, UnitBuff script = null)
        {
            var buff = new BuffTemplate { ID = id, LifeTimeMS = lifeMS, Properties = new XmdsBuffProperties() };
            script?.OverrideTemplate(ref buff);
            return buff;
        }

        /// <summary>
        /// Asks the zone's formula whether the unit may launch the skill now, as a yes/no check;
        /// tests use launchSkill where a real cast is wanted.
        /// </summary>
        private static bool TryLaunch(InstanceUnit unit, int skillID)
        {
            var param = new InstanceUnit.LaunchSkillParam(0);
            return Zone.Factory.Formula.TryLaunchSkill(unit, unit.getSkillState(skillID), ref param);
        }

        [Fact]
        public void SkillLaunchedThroughTheZoneIsRefusedInItsCooldownAndFreeAfter()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var monster = scene.AddMonster();

            // A real cast at the monster, which starts the default skill's cooldown.
            Assert.NotNull(player.launchSkill(player.DefaultSkillStatus(), new InstanceUnit.LaunchSkillParam(monster.ID)));
            // One update lets the hit land, shown by the monster's lowered HP.
            scene.Zone.Update(100);
            Assert.True(monster.CurrentHP < monster.MaxHP);

            // 100 ms after the cast the default skill is still cooling down, so the check fails.
            Assert.False(TryLaunch(player, Default));
            // The refusal's tip to the client shows up in the events only after this update.
            scene.Zone.Update(100);
            Assert.Contains(scene.Events.Of<ShowTipsEventB2C>(), e => e.Msg == "canNotSkill");

            // 1200 ms after the cast the cooldown is over, so it lasts more than 100 ms and at
            // most 1200 ms.
            scene.Zone.Update(1000);
            Assert.True(TryLaunch(player, Default));
        }

        [Fact]
        public void EachSkillGetsItsScriptOrTheDefaultOneAndTheBaseSkillIsTheUnitsDefault()
        {
            var scene = Zone.NewScene();
            var player = AddPlayer(scene, XmdsUnitPro.Magic, new GameSkill(Talent, XmdsSkillType.Active, true));
            var helper = Scene.V(player).SkillHelper;

            // Both the helper's base skill and the unit's default skill resolve to Default, the
            // first skill AddPlayer lists.
            Assert.Equal(Default, helper.GetBaseSkillID());
            Assert.Equal(Default, player.DefaultSkill.ID);
            // 9999902 has no script of its own: it is installed with the default one, which a
            // player's skill does not launch automatically.
            Assert.NotNull(player.getSkillState(Talent));
            Assert.False(player.getSkillState(Talent).CanAutoLaunch());
            // Re-initialising the base skill with the same Default skill is accepted.
            Assert.True(Scene.V(player).ReInitOverBaseSkill(new GameSkill(Default)));

            var monster = scene.AddMonster();
            // A monster made by the scene gets the same base skill as players.
            Assert.Equal(Default, Scene.V(monster).SkillHelper.GetBaseSkillID());
            Assert.Equal(Default, monster.DefaultSkill.ID);
        }

        [Fact]
        public void TalentGateRefusesWarriorsWithoutTheTalentAndTheCasterPaysIt()
        {
            var scene = Zone.NewScene();
            var warrior = AddPlayer(scene, XmdsUnitPro.Warrior, new GameSkill(Talent, XmdsSkillType.Active));
            var cache = new Cache { Value = 9 };
            // The cache must be set before the checks, since the talent gate reads its value.
            Scene.V(warrior).SetPlayerCache(cache);
            // 9 is one short of the talent cost of 10, so the warrior is refused.
            Assert.False(TryLaunch(warrior, Talent));
            cache.Value = 10;
            Assert.True(TryLaunch(warrior, Talent));
            // The base skill has no talent gate, so it passes whatever the pool holds.
            Assert.True(TryLaunch(warrior, Default));

            var mage = AddPlayer(scene, XmdsUnitPro.Magic, new GameSkill(Talent, XmdsSkillType.Active));
            var monster = scene.AddMonster();
            var mageCache = new Cache { Value = 25 };
            Scene.V(mage).SetPlayerCache(mageCache);
            Assert.NotNull(mage.launchSkill(Talent, new InstanceUnit.LaunchSkillParam(monster.ID)));
            // A real cast takes the cost: 25 − 10 = 15.
            Assert.Equal(15, mageCache.Value);
            scene.Zone.Update(100);
            mage.launchSkill(Default, new InstanceUnit.LaunchSkillParam(monster.ID));
            // The base skill costs nothing, so the pool stays at 15.
            Assert.Equal(15, mageCache.Value);
        }

        [Fact]
        public void CooldownReductionShortensActiveAndPassiveSkills()
        {
            var scene = Zone.NewScene();
            var player = AddPlayer(scene, XmdsUnitPro.Magic,
                new GameSkill(Talent, XmdsSkillType.Active) { SkillCDDecreasePercent = 2000 },
                new GameSkill(TestPassiveSkill.ID, XmdsSkillType.Passive) { SkillCDDecreasePercent = 2500 });

            // The percent is in hundredths: 5000 − 5000 × 2000 / 10000 = 4000 ms.
            Assert.Equal(4000, player.getSkillState(Talent).TotalCDTime);
            var passive = Scene.V(player).SkillHelper.GetPlayerSkillByIdExt(TestPassiveSkill.ID);
            // The passive gets its reduction as milliseconds: 10000 × 2500 / 10000 = 2500.
            Assert.Equal(2500, passive.GetDecreaseTotalTimeMS());
        }

        [Fact]
        public void ChangeSkillSwapsKeepingTheCooldownAndRemovesPassives()
        {
            var scene = Zone.NewScene();
            // The replacement skill gets a row with a 5000 ms cooldown before the swap.
            Zone.AddSkill(9999903, 5000);
            var player = AddPlayer(scene, XmdsUnitPro.Magic, new GameSkill(Talent, XmdsSkillType.Active));
            var v = Scene.V(player);
            // Puts the old skill into cooldown so the test can see the cooldown carried to the new
            // one.
            player.getSkillState(Talent).ForceIntoCD();

            // Replaces Talent with 9999903 at level 2; the old one leaves both the unit's skill
            // states and the helper.
            v.ChangeSkill(Talent, 9999903, new SkillLevelData { skillType = XmdsSkillType.Active, SkillLevel = 2 });
            Assert.Null(player.getSkillState(Talent));
            Assert.Null(v.SkillHelper.GetGameSkill(Talent));
            Assert.True(player.getSkillState(9999903).IsCD);
            Assert.Equal(2, v.SkillHelper.GetGameSkill(9999903).SkillLevel);

            // An old ID of 0 only adds, here the passive script as an SN3 skill.
            v.ChangeSkill(0, TestPassiveSkill.ID, new SkillLevelData { skillType = XmdsSkillType.SN3, SkillLevel = 1 });
            var passive = (TestPassiveSkill)v.SkillHelper.GetPlayerSkillByIdExt(TestPassiveSkill.ID);
            Assert.NotNull(passive);
            // A new ID of 0 only removes, and the removed passive's script is disposed.
            v.ChangeSkill(TestPassiveSkill.ID, 0, new SkillLevelData());
            Assert.Null(v.SkillHelper.GetPlayerSkillByIdExt(TestPassiveSkill.ID));
            Assert.True(passive.Disposed);

            // ChangeSkill reports failure by returning false for 4242.
            Assert.False(v.ChangeSkill(0, 4242, new SkillLevelData { skillType = XmdsSkillType.SN3 }));
            // RemoveSkill hands back the very GameSkill the helper held.
            Assert.Same(v.SkillHelper.GetGameSkill(9999903), v.RemoveSkill(9999903));
            Assert.Null(player.getSkillState(9999903));
        }

        [Fact]
        public void BuffRaisesAStatOnACopyOfTheBaseAndItsEndRestoresIt()
        {
            var scene = Zone.NewScene();
            var player = AddPlayer(scene, XmdsUnitPro.Magic);
            var v = Scene.V(player);
            var ends = new List<string>();
            // Collects the result string each time a buff on this player ends.
            v.RegistBuffEvent((u, b, result, sk) => ends.Add(result), XmdsVirtual.BuffEventType.End, null);

            // The buff raises the 5000 MaxHP by 1000 in the mirrored properties and on the unit,
            // while the origin properties keep 5000.
            player.AddBuff(Buff(900001, 1000, new MaxHPBuff()), player);
            Assert.Equal(6000, v.MirrorProp.MaxHP);
            Assert.Equal(6000, player.MaxHP);
            Assert.Equal(5000, v.GetOriginProp().MaxHP);
            // The stat change reaches the client as a battle property message after an update.
            scene.Zone.Update(100);
            Assert.Contains(scene.Events.Of<PlayerBattlePropChangeEventB2C>(), e => e.MaxHP == 6000);

            // 1100 ms in all passes the 1000 ms lifetime, so the buff ends with "timeout" and
            // MaxHP returns to 5000.
            scene.Zone.Update(1000);
            Assert.Equal(5000, v.MirrorProp.MaxHP);
            Assert.Equal(5000, player.MaxHP);
            Assert.Equal(new[] { "timeout" }, ends);

            // A flat max HP change takes effect at once.
            v.ChangeMaxHP(500);
            // 5000 + 500 with no update in between.
            Assert.Equal(5500, player.MaxHP);
        }

        [Fact]
        public void TryAddBuffIsAskedOfTheSenderAndTheTargetsListenersSeeIt()
        {
            var scene = Zone.NewScene();
            var player = AddPlayer(scene, XmdsUnitPro.Magic);
            var monster = scene.AddMonster();
            var m = Scene.V(monster);
            XmdsVirtual seenAttacker = null, seenHitter = null;
            bool allow = false;
            // The monster's listener records the units it is given and its return value decides
            // whether the buff is added.
            m.RegistTryAddBuffEvent((ref BuffTemplate b, XmdsVirtual a, XmdsVirtual h, GameSkill sk) =>
            {
                seenAttacker = a;
                seenHitter = h;
                return allow;
            }, null);

            // With allow false the add is refused and AddBuff returns null.
            Assert.Null(monster.AddBuff(Buff(900002, 1000), player));
            // The listener gets the target as its first unit argument and the sender as its
            // second.
            Assert.Same(m, seenAttacker);
            Assert.Same(Scene.V(player), seenHitter);

            allow = true;
            var removed = new List<BuffRemoveType>();
            // Records why buff 900002 is removed; returning false lets the removal go ahead.
            m.RegistRemoveBuffEvent((ref BuffTemplate b, XmdsVirtual p, BuffRemoveType t) => { removed.Add(t); return false; }, 900002);
            Assert.NotNull(monster.AddBuff(Buff(900002, 1000), player));
            // A second buff with the same ID replaces the first (Replace), and the removeBuff call
            // below gives Normal.
            Assert.NotNull(monster.AddBuff(Buff(900002, 1000), player));
            monster.removeBuff(900002, "code");
            Assert.Equal(new[] { BuffRemoveType.Replace, BuffRemoveType.Normal }, removed);

            // A harmful buff never reaches an invincible target.
            m.IsInvincible = true;
            var harmful = Buff(900003, 1000);
            harmful.IsHarmful = true;
            // With the target invincible the harmful buff is refused and AddBuff returns null.
            Assert.Null(monster.AddBuff(harmful, player));
        }

        [Fact]
        public void ControlBuffsStopLaunchingUntilRemoved()
        {
            var scene = Zone.NewScene();
            // ActionPriority −1 marks the skill as a displacement skill, per the trailing comment.
            Zone.AddSkill(9999904, 1000).ActionPriority = -1; // a displacement skill
            var player = AddPlayer(scene, XmdsUnitPro.Magic, new GameSkill(9999904, XmdsSkillType.Active));
            var v = Scene.V(player);
            var root = Buff(900004, 10000);
            root.IsCanMove = false;
            player.AddBuff(root, player);
            // Under root the base skill may still be launched; only the displacement skill is
            // refused.
            Assert.True(TryLaunch(player, Default));
            Assert.False(TryLaunch(player, 9999904));
            scene.Zone.Update(100);
            // The refusal is told to the client with this tip after an update.
            Assert.Contains(scene.Events.Of<ShowTipsEventB2C>(), e => e.Msg == "cannotmove_canotlaunch_dispacementskill");

            var stun = Buff(900005, 10000);
            stun.MakeStun = true;
            player.AddBuff(stun, player);
            Assert.True(v.IsInDebuffStatus());
            // A stun puts the unit in debuff status and blocks even the base skill.
            Assert.False(TryLaunch(player, Default));

            // Clears the stun and the root together, since afterwards the displacement skill
            // launches again.
            v.RemoveControlBuff();
            Assert.False(v.IsInDebuffStatus());
            Assert.True(TryLaunch(player, Default));
            Assert.True(TryLaunch(player, 9999904));
        }

        [Fact]
        public void TicksRegenerateHPAndShieldAndLeaveCombat()
        {
            var scene = Zone.NewScene();
            var player = AddPlayer(scene, XmdsUnitPro.Magic);
            var v = Scene.V(player);
            // With these values one HP tick adds 200: HP goes 1000 → 1200.
            v.MirrorProp.HPReborn = 1;
            v.MirrorProp.MaxHPReborn = 200;
            player.CurrentHP = 1000;
            player.MaxMP = 1000;
            player.CurrentMP = 0;
            // MP starts at 0 of 1000 and is full after the same 5000 ms.
            v.StartRecoverMP();

            // Updates of 100 ms: every ZONE_UPDATE_SLOW-th is a slow refresh standing for that
            // many updates' time, so 5 s of updates make one HP tick and the 5 shield ticks.
            Run(scene, 4900);
            // 49 updates of 100 ms are not yet enough for a tick.
            Assert.Equal(1000, player.CurrentHP);
            Run(scene, 100);
            // The 50th update brings the tick.
            Assert.Equal(1200, player.CurrentHP);
            Assert.Equal(1000, player.CurrentMP);

            var monster = scene.AddMonster();
            scene.Hit(player, monster);
            // Hitting the monster puts the player in PVE combat.
            Assert.Equal(BattleStatus.PVE, v.CombatState);
            // The monster would hit back and keep the player in combat.
            scene.Zone.RemoveObject(monster);
            Run(scene, 4000);
            // 4000 ms after the hit the player is still in combat.
            Assert.Equal(BattleStatus.PVE, v.CombatState);
            Run(scene, 1500);
            // By 5500 ms the player has left combat, so the timeout lies between the two.
            Assert.Equal(BattleStatus.None, v.CombatState);
        }

        /// <summary>
        /// Runs ms / 100 updates of 100 ms; integer division drops any remainder, so 150 runs one
        /// update.
        /// </summary>
        private static void Run(Scene scene, int ms)
        {
            for (int i = 0; i < ms / 100; i++)
            {
                scene.Zone.Update(100);
            }
        }

        [Fact]
        public void PKValueDecaysOncePerCycle()
        {
            var scene = Zone.NewScene();
            var player = AddPlayer(scene, XmdsUnitPro.Magic);
            var pk = ((XmdsUnitProperties)player.Info.Properties).ServerData.UnitPKInfo;
            // Starts at 3 so one decay step shows as 2.
            pk.CurPKValue = 3;
            scene.Zone.Update(59000);
            // 59000 ms in one update is not yet a full cycle.
            Assert.Equal(3, pk.CurPKValue);
            scene.Zone.Update(1000);
            // At 60000 ms in all, the value drops by exactly one.
            Assert.Equal(2, pk.CurPKValue);
            // The new value is sent to the client.
            Assert.Contains(scene.Events.Of<PlayerPKValueChangeEventB2C>(), e => e.CurPKValue == 2);
        }
    }
}
