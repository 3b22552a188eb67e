/*
 * Checks that units spawned through a scene take their stats, names, skills and behaviour from the
 * data rows picked by unit type, scene difficulty and scene type. Each test gets scenes from
 * Zone.NewScene, which starts the shared fixture on first use. Tests then advance time with
 * Zone.Update steps and read the result through Vis and Prop. Spawn registers a template only when
 * its ID is missing, so repeated spawns share one template. Logged captures console output so
 * error lines can be checked, and PlayerWithPet and AssertFollows give the pet and summon tests a
 * common setup and a common follow check.
 */
using System;
using System.IO;
using System.Linq;
using CommonAI;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using XmdsCommon.Message;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.Units;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using Xunit;

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// Units added through the zone, set up from data/data_config as the unit-kind virtuals say.
    /// </summary>
    public class UnitSetupTests
    {
        /// <summary>
        /// Templates set up earlier, such as the fixture's 1001 or one a test changed by hand, are
        /// kept as they are. The unit is added through the scene's AddMonster defaults: position
        /// (12, 10) with the given force.
        /// </summary>
        private static InstanceUnit Spawn(Scene scene, int id, UnitInfo.UnitType type = UnitInfo.UnitType.TYPE_MONSTER, int force = 2)
        {
            if (Zone.Templates.getUnit(id) == null)
            {
                Zone.AddMonsterTemplate(id, type);
            }
            return scene.AddMonster(id, force);
        }

        /// <summary>
        /// The cast expects monster-shaped visible data, which NPCs also use. Pets and summons
        /// carry other visible types, so their tests cast to PetVisibleDataB2C or
        /// SummonUnitVisibleDataB2C instead.
        /// </summary>
        private static MonsterVisibleDataB2C Vis(InstanceUnit u) => (MonsterVisibleDataB2C)u.VisibleInfo;

        /// <summary>
        /// The server prop block is where the tests find the row values (base HP, attack, defence)
        /// after setup.
        /// </summary>
        private static XmdsUnitProp Prop(InstanceUnit u) => Scene.V(u).mProp.ServerData.Prop;

        /// <summary>
        /// Console.Out is swapped only while act runs. The finally block puts the old writer back
        /// even if act throws, so later tests still write to the real console.
        /// </summary>
        private static string Logged(Action act)
        {
            var was = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                act();
            }
            finally
            {
                Console.SetOut(was);
            }
            return sw.ToString();
        }

        /// <summary>
        /// The callback runs on the SceneData before the zone is created, so difficulty, scene
        /// type, floor bonus and team flag are in place when units are set up.
        /// </summary>
        private static Scene SceneOf(string hard, CommonAI.Data.SceneType type = default, int floor = 0, bool team = false)
        {
            return Zone.NewScene(d =>
            {
                ((XmdsSceneProperties)d.Properties).ServerSceneData.SceneHard = hard;
                d.sceneType = type;
                d.MonsterAddPropPercentWithFloor = floor;
                d.isTeam = team;
            });
        }

        [Fact]
        public void MonsterGuardsItsPlaceAndGoesHomeBeyondItsLimit()
        {
            var scene = Zone.NewScene();
            // Guard range 5 and limit 8 are written onto template 1007 here, so a player placed 3
            // units away at (23, 20) starts inside the guard range.
            var info = Zone.AddMonsterTemplate(1007, UnitInfo.UnitType.TYPE_MONSTER);
            info.GuardRange = 5;
            info.GuardRangeLimit = 8;
            var monster = scene.AddMonster(1007, 2, 20, 20);
            var player = scene.AddPlayer("guarded", 1, 23, 20);
            ((XmdsInstancePlayer)player).PlayerReady();
            // Runs at most 30 steps of 100 ms, that is 3 s, and stops as soon as the player has
            // lost any HP.
            for (int i = 0; i < 30 && player.CurrentHP == player.MaxHP; i++)
            {
                scene.Zone.Update(100);
            }
            Assert.True(player.CurrentHP < player.MaxHP);

            // At x 80 the player is 60 units from the monster's spawn point, well past the limit
            // of 8. The monster should switch to going home within 60 steps (6 s).
            player.setPos(80, 20);
            for (int i = 0; i < 60 && !(monster.CurrentState is InstanceUnit.StateBackToPosition); i++)
            {
                scene.Zone.Update(100);
            }
            Assert.IsType<InstanceUnit.StateBackToPosition>(monster.CurrentState);
        }

        [Fact]
        public void MonsterStatsComeFromTheRowOfItsFightType()
        {
            var scene = Zone.NewScene();
            // 1001: Fight_Type 1 -> single_mon 10_0; 1002: Fight_Type 2 -> multiple_mon 10_0.
            var single = Spawn(scene, 1001);
            var multiple = Spawn(scene, 1002);
            Assert.Equal((1000, 100, 50), (single.MaxHP, Prop(single).BaseAttack, Prop(single).BaseDefence));
            Assert.Equal((500, 50, 25), (multiple.MaxHP, Prop(multiple).BaseAttack, Prop(multiple).BaseDefence));
            Assert.Equal(1000, single.CurrentHP);
            Assert.Equal(10, single.Level);
            Assert.Equal("Forest Wolf", Vis(single).DisplayName);
            // The monster ID is checked both in the visible data sent to clients and on the
            // monster instance itself.
            Assert.Equal(1002, Vis(multiple).MonsterID);
            Assert.Equal(1002, ((XmdsInstanceMonster)multiple).MonsterID);
        }

        [Fact]
        public void DungeonDifficultyMultipliesTheNormalRowAndTakesItsOwnName()
        {
            // Elite: dungeon_mon_ratio Normal_* 1.5, Hero: Hard_* 2, both over the Dungeon-Normal row.
            var elite = Spawn(SceneOf("Dungeon-Elite"), 1001);
            var hero = Spawn(SceneOf("Dungeon-Hero"), 1001);
            // Elite is 1.5 times the normal row's 1000/100/50, giving 1500/150/75. Hero is 2 times
            // it, giving 2000/200/100.
            Assert.Equal((1500, 150, 75), (elite.MaxHP, Prop(elite).BaseAttack, Prop(elite).BaseDefence));
            Assert.Equal((2000, 200, 100), (hero.MaxHP, Prop(hero).BaseAttack, Prop(hero).BaseDefence));
            // The hero spawn reports a different monster ID from its template's 1001, taken from
            // the difficulty's own row.
            Assert.Equal(21001, Vis(hero).MonsterID);
        }

        [Fact]
        public void TeamAbyssRatiosDoNotGrowFromSpawnToSpawn()
        {
            // AbyssMutilAddition: attack x2, HP x2 in team runs; the floor row itself stays at 1.
            var scene = SceneOf("Normal-World", CommonAI.Data.SceneType.Abyss, floor: 1, team: true);
            var first = Spawn(scene, 1001);
            var second = Spawn(scene, 1001);
            // HP and attack are doubled to 2000 and 200, while defence keeps the row's 50.
            Assert.Equal((2000, 200, 50), (first.MaxHP, Prop(first).BaseAttack, Prop(first).BaseDefence));
            // A second spawn with the same max HP shows that the multiplier is applied once per
            // spawn and does not build on the first spawn's result.
            Assert.Equal(first.MaxHP, second.MaxHP);
            // The floor-1 row still reads 1, so the team multiplier was not written back into the
            // shared row.
            Assert.Equal(1f, XmdsDataMgr.GetInstance().GetAbyssMonsterRatio(1).TowMon_Hp_Ratio);
        }

        [Fact]
        public void BossRowGivesOverridesRandomSkillsAndBattleCries()
        {
            // Skill 9999911 is registered with an 8 s cooldown before the boss spawns, so the
            // active skill drawn for it has a template to resolve.
            Zone.AddSkill(9999911, 8000);
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            // 1004: Type 2 boss, MaxAttack 777 instead of single_mon 10_2's 200, SkillType 3 with
            // MonsterSkills 1004 at 10000/10000 (one active from pool 1, one passive from pool 2).
            var boss = Spawn(scene, 1004);
            Assert.True(Scene.V(boss).IsBoss());
            Assert.Equal(10000, boss.MaxHP);
            Assert.Equal(777, Prop(boss).BaseAttack);
            // The active skill shows up in the runtime SkillStatus list. The passive skill and the
            // boss card skill are checked in the server skill list.
            Assert.Contains(boss.SkillStatus, s => s.Data.ID == 9999911);
            var skills = Scene.V(boss).mProp.ServerData.Skills.UnitSkills;
            Assert.Contains(skills, s => s.SkillID == 9999912 && s.SkillType == XmdsSkillType.Passive);
            Assert.Contains(skills, s => s.SkillID == XmdsComSrvData.BOSS_CARD_SKILLID);
            // DialogChance 100: entering combat always shouts one of its lines.
            scene.Hit(player, boss);
            // Assert.Single also fails if the battle cry fired more than once on entering combat.
            var tip = Assert.Single(scene.Events.Of<BubbleTipsEventB2C>());
            Assert.Contains(tip.Msg, new[] { "Awoo", "Grr" });
        }

        [Fact]
        public void ReviveIDsRedirectTheSpawnByTheirWeights()
        {
            var scene = Zone.NewScene();
            // 1005: Prob1 10000 -> 1002. 1006: 5000/5000 -> 1001 or 1002, both must come up.
            var redirected = Spawn(scene, 1005);
            Assert.Equal(1002, Vis(redirected).MonsterID);
            Assert.Equal(500, redirected.MaxHP);
            // Spawns 1006 forty times. With 50/50 weights, the chance that one ID never comes up
            // is 2 × 0.5^40, which is negligible. Distinct plus OrderBy makes the comparison
            // independent of draw order.
            var seen = Enumerable.Range(0, 40).Select(_ => Vis(Spawn(scene, 1006)).MonsterID).Distinct().OrderBy(i => i);
            Assert.Equal(new[] { 1001, 1002 }, seen);
        }

        [Fact]
        public void RandomNameTemplateTakesANameFromTheTable()
        {
            // Overwrites template 1007, which drops any guard ranges another test set, and turns
            // on random naming.
            Zone.AddMonsterTemplate(1007, UnitInfo.UnitType.TYPE_MONSTER).IsRandomName = true;
            var unit = Zone.NewScene().AddMonster(1007);
            // The visible DisplayName keeps the row's name, while unit.DisplayName is built from a
            // prefix and a suffix in the name table.
            Assert.Equal("Nameless Wolf", Vis(unit).DisplayName);
            string[] prefixes = { "Swift", "Old", "Grim" }, suffixes = { "Fang", "Claw", "Howler" };
            Assert.Contains(prefixes, p => unit.DisplayName.StartsWith(p));
            Assert.Contains(suffixes, s => unit.DisplayName.EndsWith(s));
        }

        [Fact]
        public void NpcTakesNameTitleAndLevelFromNpcList()
        {
            // NpcList 2002: Blacksmith / Smith / level 5, spawned at level 10.
            var npc = Spawn(Zone.NewScene(), 2002, UnitInfo.UnitType.TYPE_NPC, 1);
            // The NPC unit type gets the NPC virtual rather than the monster one.
            Assert.IsType<XmdsVirtual_NPC>(npc.Virtual);
            Assert.Equal(("Blacksmith", "Smith", 2002, "NpcList"), (Vis(npc).DisplayName, Vis(npc).Title, Vis(npc).MonsterID, Vis(npc).SenceType));
            // The NpcList row's level 5 wins over the spawn level of 10.
            Assert.Equal(5, npc.Level);
        }

        [Fact]
        public void MissingRowsAreLoggedAndFallBack()
        {
            var scene = Zone.NewScene();
            InstanceUnit monster = null, npc = null;
            // Both spawns run inside Logged, so the error lines they write to the console can be
            // asserted on.
            string log = Logged(() =>
            {
                monster = Spawn(scene, 1099);
                npc = Spawn(scene, 2099, UnitInfo.UnitType.TYPE_NPC, 1);
            });
            Assert.Contains("[ERROR]", log);
            Assert.Contains("GetMonsterAbility Error:sceneType = Normal-World id = 1099", log);
            Assert.Contains("GetNPCAbility Error: id = 2099", log);
            Assert.Equal("Cfg Err id=1099", Vis(monster).DisplayName);
            Assert.Equal(1099, Vis(monster).MonsterID);
            // A monster with no row falls back to a placeholder name and a base max HP of 0.
            Assert.Equal(0, Prop(monster).BaseMaxHP);
            // An NPC with no row keeps the name "Monster" passed by AddMonster and the spawn level
            // 10.
            Assert.Equal(("Monster", 2099, 10), (Vis(npc).DisplayName, Vis(npc).MonsterID, npc.Level));
        }

        /// <summary>
        /// Builds a player whose server data carries a pet of level 7 with 300 base HP in the given
        /// follow mode. The pet appears in the zone once PlayerReady has run.
        /// </summary>
        private static XmdsInstancePlayer PlayerWithPet(Scene scene, XmdsPetConifg.XmdsPetFollowMode mode)
        {
            var pet = new UnitInfo { ID = XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID, Name = "Pet", UType = UnitInfo.UnitType.TYPE_Dynamic, MoveSpeedSEC = 6, BaseSkillID = new LaunchSkill { SkillID = XmdsBattleSkill.DefaultSkillScriptID }, Properties = new XmdsUnitProperties() };
            // This uses indexer assignment, not Add as in Start, so calling it again in a later
            // test replaces the pet template instead of throwing.
            Zone.Templates.Units[pet.ID] = pet;
            var info = Zone.Templates.getUnit(XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID).Clone();
            ((XmdsUnitProperties)info.Properties).ServerData.UnitPetData = new PetData
            {
                BaseInfo = new PetBaseInfo { level = 7 },
                UnitProp = new XmdsUnitProp { BaseMaxHP = 300 },
                SkillInfo = new XmdsUnitSkillInfo(),
                PetConfig = new XmdsPetConifg { Mode = mode },
            };
            // The master is placed at (10, 10) with force 1.
            var player = (XmdsInstancePlayer)scene.Zone.AddPlayer(info, "master", "master", 1, 1, 10, 10, 10, 0);
            player.PlayerReady();
            return player;
        }

        /// <summary>
        /// Beyond the follow limit the follower is brought to its master; a little away it walks after.
        /// </summary>
        private static void AssertFollows(Scene scene, InstanceUnit master, InstanceUnit follower)
        {
            // Moving the master 30 units away, past the follow limit, should put the follower
            // exactly on its master after one step.
            master.setPos(40, 10);
            scene.Zone.Update(100);
            Assert.Equal((40f, 10f), (follower.X, follower.Y));
            // At 4 units the follower is near enough to walk, so only its state is checked, not
            // its position.
            master.setPos(44, 10);
            scene.Zone.Update(100);
            Assert.IsAssignableFrom<InstancePet.StateFollowMaster>(follower.CurrentState);
        }

        [Fact]
        public void PetComesWithItsMasterAndFollows()
        {
            var scene = Zone.NewScene();
            var player = PlayerWithPet(scene, XmdsPetConifg.XmdsPetFollowMode.Follow);
            // Assert.Single also checks that the player brought exactly one pet.
            var pet = Assert.Single(scene.Zone.AllUnits.OfType<XmdsInstancePet>());
            Assert.IsType<XmdsVirtual_Pet>(pet.Virtual);
            Assert.Same(player, pet.Master);
            Assert.Equal(7, pet.Level);
            Assert.Equal(300, pet.MaxHP);
            Assert.Equal(player.ID, ((PetVisibleDataB2C)pet.VisibleInfo).BaseInfo.MasterID);
            Assert.Equal(player.PlayerUUID, Scene.V(pet).GetPlayerUUID());

            AssertFollows(scene, player, pet);

            // A temporary pet without a master stands by on its own.
            var temp = Zone.Templates.getUnit(XmdsConstConfig.DEFAULT_PET_TEMPLATE_ID).Clone();
            temp.SumType = SummonType.TempPet;
            var lone = scene.Zone.AddUnit(temp, "lone", 1, 1, 30, 30, 0);
            scene.Zone.Update(100);
            Assert.IsType<InstanceUnit.StateIdle>(lone.CurrentState);
        }

        [Fact]
        public void GuardPetsAndSummonsHitTheMonsterTheirMasterFightsAndFollowPetsDoNot()
        {
            // The same scenario runs once per mode. Only the pet's expected result differs between
            // them.
            foreach (var mode in new[] { XmdsPetConifg.XmdsPetFollowMode.Guard, XmdsPetConifg.XmdsPetFollowMode.Follow })
            {
                var scene = Zone.NewScene();
                var player = PlayerWithPet(scene, mode);
                var pet = scene.Zone.AllUnits.OfType<XmdsInstancePet>().Single();
                var summon = scene.AddSummon(player, 10);
                // The master walks a few steps and its pet and summon walk after it first.
                player.setPos(14, 10);
                for (int i = 0; i < 10; i++)
                {
                    scene.Zone.Update(100);
                }
                Assert.True(pet.X > 12 && summon.X > 12);
                // The monster is placed at x 16, within reach of the master's skill range of 5.
                var monster = scene.AddMonster(x: 16);
                int petHits = 0, summonHits = 0;
                pet.OnSkillHitTarget += () => petHits++;
                summon.OnSkillHitTarget += () => summonHits++;
                for (int i = 0; i < 10; i++)
                {
                    // HP is refilled each round so the monster stays alive for all ten rounds,
                    // which cover 5 s of zone time at 500 ms per step.
                    monster.AddHP(monster.MaxHP);
                    scene.Hit(player, monster);
                    scene.Zone.Update(500);
                }
                // The pet should land hits only in Guard mode, while the summon hits in both
                // modes.
                Assert.Equal(mode == XmdsPetConifg.XmdsPetFollowMode.Guard, petHits > 0);
                Assert.True(summonHits > 0);
            }
        }

        [Fact]
        public void SummonTakesItsRowAndFollowsItsSummoner()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            ((XmdsInstancePlayer)player).PlayerReady();
            // AddSummon re-registers template 3001 as a summon with a one-minute life each time it
            // is called.
            var summon = (XmdsInstanceSummonUnit)scene.AddSummon(player);
            Assert.IsType<XmdsVirtual_SummonUnit>(summon.Virtual);
            // Monster row 3001: Spirit Wolf, Fight_Type 2 at level 10 -> multiple_mon 10_0.
            Assert.Equal(("Spirit Wolf", 500, 10), (summon.DisplayName, summon.MaxHP, summon.Level));
            Assert.Equal(player.ID, ((SummonUnitVisibleDataB2C)summon.VisibleInfo).MasterObjID);
            Assert.Equal(player.PlayerUUID, Scene.V(summon).GetPlayerUUID());

            AssertFollows(scene, player, summon);

            // The summon leaves when its summoner does.
            player.kill(null, false);
            scene.Zone.Update(100);
            Assert.True(summon.IsDead());
        }
    }
}
