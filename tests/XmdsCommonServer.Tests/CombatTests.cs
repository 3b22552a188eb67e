/*
 * Tests damage, healing, threat, PK and targeting rules through the zone and its formula. OnHit
 * asks the formula for a hit's result without changing HP, while scene.Hit runs a real hit. K
 * repeats the defence reduction dmg × (1 − def/(def + k)) truncated to int, and Near allows one
 * point either way where several rates combine. Each test builds its own scene and sets unit
 * properties through the units' virtuals (Scene.V) before hitting.
 */
using System;
using System.IO;
using System.Linq;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Units;
using Xunit;

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// Combat rules through the zone and the formula hooks: a player (attack 800, no defence)
    /// and monster 1001 (1000 HP, attack 100, defence 50, state level 0) from the start tables.
    /// </summary>
    public class CombatTests
    {
        /// <summary>
        /// A new source is made per call unless one is passed, so a test can read what the formula
        /// wrote into it, as CritAndIgnoreDefence does with OutClientState.
        /// </summary>
        private static int OnHit(InstanceUnit a, InstanceUnit t, AttackSource source = null)
        {
            return Zone.Factory.Formula.OnHit(a, source ?? new AttackSource(Zone.DefaultSkill.Attack), t);
        }

        /// <summary>
        /// For example, K(50, 4342, 800) = (int)(800 × (1 − 50/4392)) = (int)790.89 = 790.
        /// </summary>
        private static int K(int def, int k, double dmg) => (int)(dmg * (1 - (double)def / (def + k)));

        private static void Near(double expected, int actual) => Assert.InRange(actual, (int)expected - 1, (int)expected + 1);

        [Fact]
        public void HitTakesDefenceByTheAttackersStateLevelAndLowersHP()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            // At state level 0 the defence constant is 4342, giving 790.
            Assert.Equal(K(50, 4342, 800), OnHit(p, m));
            Scene.V(p).mProp.ServerData.BaseInfo.StateLv = 12;
            // At state level 12 it is 7500, so the same defence takes less: 794.
            Assert.Equal(K(50, 7500, 800), OnHit(p, m));

            // Only the real hit changes HP: 1000 − 794 = 206, untouched by the two OnHit calls
            // above.
            scene.Hit(p, m);
            Assert.Equal(1000 - K(50, 7500, 800), m.CurrentHP);
        }

        [Fact]
        public void CritAndIgnoreDefence()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            var vp = Scene.V(p);
            // A certain crit with CritDamage 5000 turns 800 into 1200 before defence and 1186
            // after.
            vp.MirrorProp.CritRate = 10000;
            vp.MirrorProp.CritDamage = 5000;
            var source = new AttackSource(Zone.DefaultSkill.Attack);
            Assert.Equal(K(50, 4342, 1200), OnHit(p, m, source));
            // The formula marks the crit in the source as client state 1.
            Assert.Equal(1, source.OutClientState);

            vp.MirrorProp.CritRate = 0;
            // Full defence ignore from the attacker's property gives the raw 800; the source's
            // ignoreDef gives the same in the last assertion.
            vp.MirrorProp.IgnoreDefensePer = 10000;
            Assert.Equal(800, OnHit(p, m));
            vp.MirrorProp.IgnoreDefensePer = 0;
            Assert.Equal(800, OnHit(p, m, new AttackSource(Zone.DefaultSkill.Attack) { ignoreDef = 10000 }));
        }

        [Fact]
        public void AgainstMonstersTheMonsterBonusFateAndElementAdd()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            var vp = Scene.V(p);
            int plain = K(50, 4342, 800);
            // Bonuses against monsters add rather than multiply. From 790, 2500 gives × 1.25 =
            // 987.5, and each later 1000 adds 0.10: 1066.5, then 1145.5.
            vp.MirrorProp.monsterDamageAdd = 2500;
            Near(plain * 1.25, OnHit(p, m));

            // Fate 1 (Attack) is countered by the fate before it in the ring, 5 (Dodge).
            Scene.V(m).mProp.ServerData.Prop.fateType = UnitFateType.Attack;
            // Index 4 is the entry for the countering fate 5.
            vp.MirrorProp.MonsterRestraint[4] = 1000;
            Near(plain * 1.35, OnHit(p, m));
            // Element 4 restrains fate 1.
            vp.mProp.ServerData.Prop.ArtifactIndex = 4;
            vp.MirrorProp.ArtifactRestraint[4] = 1000;
            Near(plain * 1.45, OnHit(p, m));

            // A fate out of range is a data error: no damage at all.
            Scene.V(m).mProp.ServerData.Prop.fateType = UnitFateType.MAX;
            // A new AttackProp carrying only the default skill's properties; with fate MAX the
            // result is 0.
            Assert.Equal(0, OnHit(p, m, new AttackSource(new AttackProp { Properties = Zone.DefaultSkill.Attack.Properties })));
        }

        [Fact]
        public void MonsterOnPlayerUsesTheMonsterDefenceTable()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            var vp = Scene.V(p);
            // No crit, so the result is exactly the monster's attack of 100 on a player with no
            // defence.
            Scene.V(m).MirrorProp.CritRate = 0;
            Assert.Equal(100, OnHit(m, p));
            // A player past state level 0 against a state-6 monster (table value 10000): a
            // monster defence of 30000 halves the damage.
            vp.mProp.ServerData.BaseInfo.StateLv = 1;
            Scene.V(m).mProp.ServerData.BaseInfo.StateLv = 6;
            vp.MirrorProp.monsterDef = 30000;
            Assert.Equal(50, OnHit(m, p));
            // monsterDamageReduce 2000 takes 20 % off after defence: 50 × 0.8 = 40.
            vp.MirrorProp.monsterDamageReduce = 2000;
            Assert.Equal(40, OnHit(m, p));
        }

        [Fact]
        public void ADungeonMonsterRepressesLowerLevels()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            // Monster 1008: Type 1 (DUNGEON), LvRepress 1, level 20, attack 200 (single_mon 20_1).
            Zone.AddMonsterTemplate(1008, UnitInfo.UnitType.TYPE_MONSTER);
            var w = scene.AddMonster(1008);
            // The dungeon template has level repression on, so a level gap raises its damage.
            Assert.True(Scene.V(w).IsLvRepress());
            // Ten levels above a player without defence: 200 * (1 + 10 * 0.05).
            scene.Hit(w, p);
            // The player's 5000 HP less the 300.
            Assert.Equal(5000 - 300, p.CurrentHP);
            // At equal level there is no gap, and the damage is the plain 200.
            p.Level = 20;
            Assert.Equal(200, OnHit(w, p));
        }

        [Fact]
        public void PlayerOnPlayerTakesThePvpFactorAndTheElementCounter()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var p2 = scene.AddPlayer("player-2", 1, 11, 10);
            // Between players the PvP factor 0.7 applies: 800 × 0.7 = 560.
            Assert.Equal(560, OnHit(p, p2));
            // The attacker has element 0 and the defender none: the flat counter bonus (10 %).
            Scene.V(p).mProp.ServerData.Prop.ArtifactIndex = 0;
            // The 10 % counter gives 880, then × 0.7 = 616.
            Assert.Equal((int)(880 * 0.7f), OnHit(p, p2));
            Scene.V(p).MirrorProp.PlayerDamageAdd = 1000;
            // PlayerDamageAdd multiplies on its own, unlike the added monster bonuses: 800 × 1.1 ×
            // 1.1 × 0.7 ≈ 677.6.
            Near(800 * 1.1 * 1.1 * 0.7, OnHit(p, p2));
        }

        [Fact]
        public void ANegativeResultHealsAndTheHealAddsThreatForTheHeir()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var healer = scene.AddPlayer("player-2", 1, 11, 10);
            var m = scene.AddMonster();
            // p's hit makes it the monster's heir; the healer has dealt no damage.
            scene.Hit(p, m);
            Assert.Same(p, Scene.V(m).mHateSystem.GetHeirs());

            // A healing skill script: a cal-damage handler gives a negative result with a threat rate.
            var skill = Zone.AddSkill(9999931, 1000, XmdsSkillType.Active);
            skill.AttackRange = 50;
            skill.Attack.Attack = 0;
            Scene.V(healer).RegistCalDamage((XmdsVirtual a, XmdsVirtual h, AttackSource s, GameSkill gs, ref XmdsVirtual.AtkResult r, ref int d) =>
            {
                r.ThreatValue = 20000;
                d = -300;
                return true;
            }, new GameSkill(9999931), false);
            Assert.Equal(-300, OnHit(healer, p, new AttackSource(skill.Attack)));
            // Healing p, whom the monster hates, gives the healer threat on it: 300 × 20000 /
            // 10000 = 600.
            Assert.Equal(600, HateOf(m, healer));

            // Cast through the zone, the negative result adds to the target's HP.
            healer.AddSkill(skill, false, false);
            p.CurrentHP = 1000;
            Assert.NotNull(healer.launchSkill(9999931, new InstanceUnit.LaunchSkillParam(p.ID)));
            scene.Zone.Update(100);
            // The −300 result adds to HP: 1000 + 300.
            Assert.Equal(1300, p.CurrentHP);
        }

        [Fact]
        public void AHealOverTimeShorterThanOneTickHealsAllAtOnce()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            p.CurrentHP = 1000;
            // 300 HP over 200 ms, stamped 200 ms ahead.
            Scene.V(p).ReceiveMsgR2B(new PropertyChangeEventR2B { ChangeType = PropertyChangeEventR2B.PropertyChangeType.HP, ChangeValue = 300, Duration = 200, TimestampMS = CommonLang.TimeUtil.GetTimestampMS() + 200 });
            // The heal lasts less than one tick, so the first step adds all 300 and the later 500
            // ms step adds nothing.
            scene.Zone.Update(100);
            Assert.Equal(1300, p.CurrentHP);
            scene.Zone.Update(500);
            Assert.Equal(1300, p.CurrentHP);
        }

        private static long HateOf(InstanceUnit owner, InstanceUnit unit)
        {
            var list = new System.Collections.Generic.List<CommonAI.Zone.Helper.HateSystem.HateInfo>();
            Scene.V(owner).mHateSystem.GetHateList(list);
            // Gives −1 when the unit has no entry, so absent can be told from zero.
            return list.FirstOrDefault(h => h.Unit == unit)?.HateValue ?? -1;
        }

        [Fact]
        public void ShieldsAbsorbThroughTheHitHandlers()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            m.MaxMP = 500;
            m.CurrentMP = 500;
            // A shield on the monster takes 300 of each hit; the attacker's hit breaks 200 of the bar.
            Scene.V(m).RegistOnHitDamage((float d, XmdsVirtual h, XmdsVirtual a, AttackSource s, ref XmdsVirtual.AtkResult r, DamageType t, GameSkill gs, ref bool over) =>
            {
                s.OutClientState = 4;
                return Math.Max(0, d - 300);
            }, null, true);
            Scene.V(p).RegistOnHitOther((float d, XmdsVirtual h, XmdsVirtual a, AttackSource s, ref XmdsVirtual.AtkResult r, DamageType t, GameSkill gs, ref bool over) =>
            {
                r.breakShieldValue = 200;
                return d;
            }, null, true);
            scene.Hit(p, m);
            // 790 damage less the shield's 300 is 490, leaving 510 HP.
            Assert.Equal(1000 - (K(50, 4342, 800) - 300), m.CurrentHP);
            // The monster's MP is what breakShieldValue lowers: 500 − 200.
            Assert.Equal(300, m.CurrentMP);
        }

        [Fact]
        public void KillingAPlayerRaisesThePKValueLevelAndNameColour()
        {
            // The scene-data hook turns on PK counting for this scene.
            var scene = Zone.NewScene(d => ((XmdsSceneProperties)d.Properties).ServerSceneData.CalPKValue = true);
            var p = scene.AddPlayer();
            var p2 = scene.AddPlayer("player-2", 1, 11, 10);
            var p3 = scene.AddPlayer("player-3", 1, 12, 10);
            var vp = (XmdsVirtual_Player)Scene.V(p);
            p2.CurrentHP = 1;
            scene.Hit(p, p2);
            Assert.True(p2.IsDead());
            // One kill adds PK_KILL_ADD and gives black name, which is also sent to the client as
            // an event.
            Assert.Equal(XmdsGameConfig.Instance.PK_KILL_ADD, vp.getPkValue());
            Assert.Equal(PKLevel.BLACK_NAME, vp.GetCurPKLevel());
            Assert.Equal(PKLevel.BLACK_NAME, scene.Events.Of<PlayerPKLvChangeEventB2C>().Last().CurLv);
            // The PK state is the killer's own.
            Assert.Equal(0, ((XmdsVirtual_Player)Scene.V(p3)).getPkValue());

            // Passes the default skill's cooldown before the second hit.
            scene.Zone.Update(1000);
            p3.CurrentHP = 1;
            scene.Hit(p, p3);
            Assert.Equal(2 * XmdsGameConfig.Instance.PK_KILL_ADD, vp.getPkValue());
            // Two kills double the value, and the level is then YELLOW.
            Assert.Equal(PKLevel.YELLOW, vp.GetCurPKLevel());
        }

        [Fact]
        public void AKillListenerHearsItsUnitsKillAndNotAnothers()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var p2 = scene.AddPlayer("player-2", 1, 11, 10);
            var heard = new System.Collections.Generic.List<(XmdsVirtual, XmdsVirtual)>();
            // The listener sits on p only; it records (attacker, dead) and returns true.
            Scene.V(p).RegistKillOtherEvent((a, d, info) => { heard.Add((a, d)); return true; }, null, 0);
            var m2 = scene.AddMonster();
            m2.CurrentHP = 1;
            // p2's kill comes first and must not reach p's listener.
            scene.Hit(p2, m2);
            var m = scene.AddMonster();
            m.CurrentHP = 1;
            scene.Hit(p, m);
            Assert.True(m2.IsDead() && m.IsDead());
            Assert.Equal((Scene.V(p), Scene.V(m)), Assert.Single(heard));
        }

        [Fact]
        public void TheBossCreditsDamagePerPlayerAndTheHeirsTeamShares()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var mate = scene.AddPlayer("player-2", 1, 11, 10);
            var far = scene.AddPlayer("player-3", 1, 100, 100);
            Zone.AddMonsterTemplate(1003, UnitInfo.UnitType.TYPE_MONSTER);
            var boss = scene.AddMonster(1003);
            var vb = (XmdsVirtual_Monster)Scene.V(boss);
            Assert.True(vb.IsBoss());
            // The team message lists all three players, but player-3, placed at 100,100, is
            // missing from the shared lists below.
            Scene.V(p).ReceiveMsgR2B(new TeamInfoEventR2B { UUIDList = new System.Collections.Generic.List<string> { "player-1", "player-2", "player-3" } });

            scene.Hit(p, boss);
            // The boss starts at full HP, so the HP it lost is exactly what player-1 dealt,
            // credited under its uuid.
            int dealt = boss.MaxHP - boss.CurrentHP;
            Assert.Equal(dealt, vb.GetSufferDamage()["player-1"].Damage);
            // One HP left, so the mate's hit after the cooldown step kills it.
            boss.CurrentHP = 1;
            scene.Zone.Update(1000);
            scene.Hit(mate, boss);
            Assert.True(boss.IsDead());
            Assert.Equal(new[] { "player-1", "player-2" }, vb.mHateSystem.GetSharedList());
            Assert.Equal(new[] { "player-1", "player-2" }, vb.mHateSystem.GetAtkAssistantList().OrderBy(x => x));
        }

        [Fact]
        public void ThreatPicksTheTargetAndTheHeirSwitchesAfterTenSeconds()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var p2 = scene.AddPlayer("player-2", 1, 11, 10);
            var m = scene.AddMonster();
            var hate = Scene.V(m).mHateSystem;
            // A large max HP keeps the monster alive through every hit.
            m.SetMaxHP(100000, true);
            Scene.V(p).mProp.ServerData.BaseInfo.name = "Hero";
            scene.Hit(p, m);
            // The first hit's threat equals its 790 damage.
            Assert.Equal(K(50, 4342, 800), HateOf(m, p));
            Scene.V(p2).MirrorProp.BaseAttack = 2000;
            scene.Hit(p2, m);
            // p2's bigger hit puts it on top of the threat, while p, the first to hit, stays the
            // heir.
            Assert.Same(p2, hate.GetHated());
            Assert.Same(p, hate.GetHeirs());
            Assert.Equal("Hero", ((MonsterVisibleDataB2C)m.VisibleInfo).UnitHeirInfo.Name);

            // Hits by someone outside the heir's team do not keep the heir.
            for (int i = 0; i < 10; i++)
            {
                // Ten one-second steps pass with no hits from p's team; then the heir clears and
                // clients get a null heir.
                scene.Zone.Update(1000);
            }
            Assert.Null(hate.GetHeirs());
            Assert.Null(scene.Events.Of<MonsterHeirInfoChangeEventB2C>().Last().UnitHeirInfo);
            // The next hit makes p2 the heir.
            scene.Hit(p2, m);
            Assert.Same(p2, hate.GetHeirs());

            // Taunt: 1.3 times the top threat.
            long top = HateOf(m, p2);
            // p's taunt sets its threat to 1.3 × the top value and makes it the target.
            hate.MockingInheritHatred(Scene.V(p));
            Assert.Equal((long)(top * 1.3), HateOf(m, p));
            Assert.Same(p, hate.GetHated());
            // A weak taunter adds 100 times its own attack.
            top = HateOf(m, p);
            Scene.V(p2).MirrorProp.BaseAttack = 0;
            hate.MockingInheritHatred(Scene.V(p2));
            Assert.Equal(top + Scene.V(p2).MirrorProp.GetFinalAttack(true) * 100, HateOf(m, p2));
        }

        [Fact]
        public void HeirHPShareHoldsForLargeHP()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            var vp = Scene.V(p);
            vp.mProp.ServerData.Prop.BaseMaxHP = 1000000;
            p.SetMaxHP(1000000, true);
            p.CurrentHP = 600000;
            vp.mProp.ServerData.BaseInfo.name = "Hero";
            scene.Hit(p, m);
            // 600000 of 1000000 is 60 %, given in ten-thousandths as 6000; 600000 × 10000 lies
            // past int's range, which this size checks.
            Assert.Equal(6000, ((MonsterVisibleDataB2C)m.VisibleInfo).UnitHeirInfo.hpPercent);
        }

        [Fact]
        public void WhoMayAttackWhom()
        {
            var scene = Zone.NewScene();
            var zone = scene.Zone;
            var p = scene.AddPlayer();
            var p2 = scene.AddPlayer("player-2", 1, 11, 10);
            var m = scene.AddMonster();
            var skill = Zone.DefaultSkill;
            ((XmdsInstancePlayer)p).PlayerReady();
            ((XmdsInstancePlayer)p2).PlayerReady();
            Func<InstanceUnit, InstanceUnit, bool> enemy = (a, t) => zone.IsAttackable(a, t, SkillTemplate.CastTarget.ENEMY, AttackReason.Default, skill);
            Assert.True(enemy(p, m));
            Assert.False(enemy(m, scene.AddMonster(force: 2)));
            Assert.True(zone.IsAttackable(p, m, SkillTemplate.CastTarget.EnemyNoSelf, AttackReason.Default, skill));
            // EnemyNoSelf rules out the attacker itself.
            Assert.False(zone.IsAttackable(p, p, SkillTemplate.CastTarget.EnemyNoSelf, AttackReason.Default, skill));
            // Same force in peace mode: allies; in All mode anyone not one's own.
            Assert.False(enemy(p, p2));
            // A summon's team-only check keeps to its summoner's team.
            var summon = scene.AddSummon(p);
            // The summon's own master passes the team-with-master check, while another player does
            // not.
            Assert.True(zone.IsAttackable(summon, p, SkillTemplate.CastTarget.TeamMemberWithMaster, AttackReason.Default, skill));
            Assert.False(zone.IsAttackable(summon, p2, SkillTemplate.CastTarget.TeamMemberWithMaster, AttackReason.Default, skill));
            // The PK mode arrives as a server message, and in All mode p2 becomes an enemy.
            Scene.V(p).ReceiveMsgR2B(new PlayerPKModeChangeEventR2B { CurPKMode = PKMode.All });
            Assert.True(enemy(p, p2));
            Assert.True(zone.IsAttackable(p, p2, SkillTemplate.CastTarget.TeamMemberWithMaster, AttackReason.Default, skill));

            // A target in a safe area, and a unit of force 0, may not be attacked.
            p2.CurrentArea = new InstanceUnit.ZoneArea { CurrentMapNodeValue = unchecked((int)0xFF808080) };
            // The step lets the unit's virtual see its new area before IsInSafeArea is read.
            zone.Update(100);
            Assert.True(Scene.V(p2).IsInSafeArea());
            Assert.False(enemy(p, p2));
            Assert.False(enemy(p, scene.AddMonster(force: 0)));

            // A unit without its virtual yet.
            var bare = new XmdsInstanceMonster(zone, Zone.Templates.getUnit(Zone.MonsterID).Clone(), "bare", 2, 10);
            Assert.False(enemy(p, bare));
            Assert.False(zone.IsAttackable(bare, p, SkillTemplate.CastTarget.ENEMY, AttackReason.Default, skill));
        }

        [Fact]
        public void PetsAndSummonsSideWithTheirMaster()
        {
            var scene = Zone.NewScene();
            var zone = scene.Zone;
            // Placing the pet template in the shared templates lets the master's pet data yield a
            // pet once the player is added.
            var pet = new UnitInfo { ID = XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID, Name = "Pet", UType = UnitInfo.UnitType.TYPE_Dynamic, MoveSpeedSEC = 6, BaseSkillID = new LaunchSkill { SkillID = Zone.DefaultSkill.ID }, Properties = new XmdsUnitProperties() };
            Zone.Templates.Units[pet.ID] = pet;
            var info = Zone.Templates.getUnit(XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID).Clone();
            ((XmdsUnitProperties)info.Properties).ServerData.UnitPetData = new PetData { BaseInfo = new PetBaseInfo { level = 10 }, UnitProp = new XmdsUnitProp { BaseMaxHP = 300 }, SkillInfo = new XmdsUnitSkillInfo(), PetConfig = new XmdsPetConifg() };
            var master = (XmdsInstancePlayer)zone.AddPlayer(info, "master", "master", 1, 1, 10, 10, 10, 0);
            var p2 = (XmdsInstancePlayer)scene.AddPlayer("player-2", 1, 11, 10);
            master.PlayerReady();
            p2.PlayerReady();
            var m = scene.AddMonster();
            // The one pet that is not a summon.
            var p = zone.AllUnits.OfType<XmdsInstancePet>().Single(u => !(u is XmdsInstanceSummonUnit));
            var s = scene.AddSummon(master);
            Func<InstanceUnit, InstanceUnit, bool> enemy = (a, t) => zone.IsAttackable(a, t, SkillTemplate.CastTarget.ENEMY, AttackReason.Default, Zone.DefaultSkill);
            // Uses ENEMY and the Default reason, like the enemy check.
            bool Allies(InstanceUnit a, InstanceUnit t) => Scene.V(a).IsAllies(Scene.V(t), SkillTemplate.CastTarget.ENEMY, AttackReason.Default);

            // In peace mode both pet and summon attack the monster and never their master.
            Assert.True(enemy(p, m) && enemy(s, m));
            Assert.False(enemy(p, master) || enemy(s, master) || enemy(m, p));
            Assert.True(Allies(p, p2) && Allies(s, p2));
            Assert.False(enemy(s, p2));

            // The master's PK mode is theirs: the other player is now an enemy of the summon both
            // ways, while a pet still touches no player but its master and no player targets it.
            Scene.V(master).ReceiveMsgR2B(new PlayerPKModeChangeEventR2B { CurPKMode = PKMode.All });
            Scene.V(p2).ReceiveMsgR2B(new PlayerPKModeChangeEventR2B { CurPKMode = PKMode.All });
            Assert.False(Allies(p, p2) || Allies(s, p2));
            Assert.True(enemy(s, p2) && enemy(p2, s));
            Assert.False(enemy(p, p2) || enemy(p2, p));
            // Both stay allies of their master.
            Assert.True(Allies(p, master) && Allies(s, master));
        }

        [Fact]
        public void OutOfRangeDamageIsLogged()
        {
            var scene = Zone.NewScene();
            var p = scene.AddPlayer();
            var m = scene.AddMonster();
            // A crit for four times the attack, doubled twice: far above the attack.
            var vp = Scene.V(p);
            vp.MirrorProp.BaseAttack = 2000;
            vp.MirrorProp.CritRate = 10000;
            vp.MirrorProp.CritDamage = 30000;
            vp.MirrorProp.AllDmgAdd = 10000;
            vp.MirrorProp.monsterDamageAdd = 10000;
            // Console output is redirected to capture the formula's log and restored in finally,
            // so later tests write to the real console.
            var old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                // Only a result above 20000 is needed for the log line to appear.
                Assert.True(OnHit(p, m) > 20000);
            }
            finally
            {
                Console.SetOut(old);
            }
            // Looks for the fixed text the formula logs for out-of-range damage.
            Assert.Contains("伤害异常", log.ToString());
        }
    }
}
