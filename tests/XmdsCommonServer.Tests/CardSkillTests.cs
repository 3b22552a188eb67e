/*
 * Drives the card system end to end through the zone. Units earn cards from damage by a
 * per-profession rate and cooldown, and four cards fire a card skill after a delay; draws,
 * strengthening, out-of-combat clearing and boss cards follow their settings. Five CardTestSkill
 * subclasses serve as the player card scripts, and each records its firing in the static Fired
 * list, which the constructor clears. Each test instance appends profession rows to the shared
 * XmdsConfig, makes slot 0 earn on every hit and drops the module's cached table; Dispose undoes
 * all three. Zone start-up and template registration run once per process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using XmdsCommon.CYVATROModule.Interface;
using XmdsCommon.Message;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.CardSkill;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using XmdsCommonServer.XLS.Data;
using XmdsCommonSkill.Plugin.CardSkill;
using Xunit;

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// A card skill as the game's card scripts use the module: it loads the strengthening for its
    /// trigger and records what fired. Its own hits deal 10.
    /// </summary>
    public abstract class CardTestSkill : UnitSkill, IJSGCardSkill
    {
        /// <summary>
        /// Shared by every test and every card skill subclass. Each entry holds the skill id,
        /// owner, target, number of same cards, and the Dmg strengthening value or 0. Nothing is
        /// added before the trigger delay runs out, so tests read it after FirePending.
        /// </summary>
        public static readonly List<(int skill, XmdsVirtual owner, XmdsVirtual target, int sames, int dmg)> Fired = new();

        public override int GetSkillValue(AbstractSkillType type) => 0;

        public int GetEffectID(int skillLv, int sameNums) => 0;

        public void TriggerCardSkill(XmdsVirtual player, XmdsVirtual hitter, AttackSource source, CardSkillData skillData, int sameNums)
        {
            // Loading the strengthening for this trigger must come first. GetStrengthInfo then
            // gives the summed Dmg value for this firing, as the 120-then-20 of the strengthening
            // test shows.
            player.CardModule.TriggerSkillLoadStrength(skillData, sameNums);
            IntIntData dmg = player.CardModule.GetStrengthInfo(CardStrengthenType.Dmg);
            // sameNums is the layer count the module passes, e.g. 3 for a hand of 0,2,2,2 and 1
            // for four different kinds.
            Fired.Add((skillData.skillId, player, hitter, sameNums, dmg == null ? 0 : dmg.value1));
        }

        public override bool OnCallDamageProcess(XmdsVirtual attacker, XmdsVirtual hitter, AttackSource source, GameSkill gs, ref XmdsVirtual.AtkResult result, ref int damage)
        {
            // A fixed 10 lets the first test see exactly 10 HP lost when a card skill is cast
            // straight at a monster.
            damage = 10;
            return true;
        }
    }

    /// <summary>
    /// There is one subclass per card skill id, FirstCardSkill to FirstCardSkill + 4. Four type-0
    /// cards fire FirstCardSkill, three type-2 cards fire FirstCardSkill + 2, and four different
    /// kinds fire FirstCardSkill + 4.
    /// </summary>
    public class CardTestSkill0 : CardTestSkill { public override int SkillID => CardSkillTests.FirstCardSkill; }
    public class CardTestSkill1 : CardTestSkill { public override int SkillID => CardSkillTests.FirstCardSkill + 1; }
    public class CardTestSkill2 : CardTestSkill { public override int SkillID => CardSkillTests.FirstCardSkill + 2; }
    public class CardTestSkill3 : CardTestSkill { public override int SkillID => CardSkillTests.FirstCardSkill + 3; }
    public class CardTestSkill4 : CardTestSkill { public override int SkillID => CardSkillTests.FirstCardSkill + 4; }

    public class CardSkillTests : IDisposable
    {
        public const int FirstCardSkill = 9913001;
        private const int BossID = 1003;
        /// <summary>
        /// Guards Register, because xUnit makes a new instance of this class for every test.
        /// </summary>
        private static bool sRegistered;
        /// <summary>
        /// Slot 0's own values, saved so Dispose can put them back.
        /// </summary>
        private readonly int mSlot0Rate, mSlot0Interval;
        /// <summary>
        /// The rows this instance appended; Dispose removes them again by reference.
        /// </summary>
        private readonly List<XmdsCardCfg> mAdded = new();

        private static XmdsConfig Cfg => XmdsConfig.Instance;

        public CardSkillTests()
        {
            Register();
            // Per-profession card settings: Warrior never earns, Magic earns once a minute,
            // Taoist on every damaging hit; slot 0 (monsters) on every hit.
            mAdded.Add(new XmdsCardCfg { pro = XmdsUnitPro.Warrior, rate = 0, interval = 0 });
            mAdded.Add(new XmdsCardCfg { pro = XmdsUnitPro.Magic, rate = GlobalData.RATE_BASE, interval = 60000 });
            mAdded.Add(new XmdsCardCfg { pro = XmdsUnitPro.Taoist, rate = GlobalData.RATE_BASE, interval = 0 });
            // The rows are appended, so existing rows, slot 0 among them, keep their positions.
            Cfg.CARD_CFG.AddRange(mAdded);
            mSlot0Rate = Cfg.CARD_CFG[0].rate;
            mSlot0Interval = Cfg.CARD_CFG[0].interval;
            // Full rate and no cooldown for slot 0, so every monster hit earns a card.
            Cfg.CARD_CFG[0].rate = GlobalData.RATE_BASE;
            Cfg.CARD_CFG[0].interval = 0;
            // Drops the cached table so the card modules built in this test read the rows just
            // changed.
            ReloadCardCfg();
            CardTestSkill.Fired.Clear();
        }

        public void Dispose()
        {
            // Undoes the constructor: rows out, slot 0 restored, cache dropped, so later tests see
            // the original settings.
            mAdded.ForEach(c => Cfg.CARD_CFG.Remove(c));
            Cfg.CARD_CFG[0].rate = mSlot0Rate;
            Cfg.CARD_CFG[0].interval = mSlot0Interval;
            ReloadCardCfg();
        }

        /// <summary>
        /// The card module reads the settings once into a table; the next Init reads them again.
        /// </summary>
        private static void ReloadCardCfg()
        {
            // Sets the private static field to null through reflection. If the field name changes,
            // GetField returns null and SetValue throws.
            typeof(CYVATROCardModuleBase).GetField("S_CARD_CFG", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// The card skills' rows are in SkillData.xlsx (sheet CardSkill: 9913001-9913005 and the boss's
        /// 1999000, DamageType 2 = physical), so start-up registers the scripts above and the boss
        /// card script; the engine's templates are made here.
        /// </summary>
        private static void Register()
        {
            // The flag is checked and set before Zone.Start, so a second instance returns at once.
            if (sRegistered)
            {
                return;
            }
            sRegistered = true;
            Zone.Start();
            Zone.AddMonsterTemplate(BossID, UnitInfo.UnitType.TYPE_MONSTER);
            for (int i = 0; i < 5; i++)
            {
                // Cooldown 0, so a card skill can fire again within one test.
                Zone.AddSkill(FirstCardSkill + i, 0, XmdsSkillType.CARD);
            }
            // The card system fires it; it stays in cooldown so no unit casts it.
            Zone.AddSkill(XmdsComSrvData.BOSS_CARD_SKILLID, int.MaxValue, XmdsSkillType.CARD);
        }

        /// <summary>
        /// A player as the game server sends it: profession, card weights and five card skills.
        /// </summary>
        private static InstancePlayer AddCardPlayer(Scene scene, string uuid, XmdsUnitPro pro, params int[] weights)
        {
            // Cloning keeps the changes below off the shared player template.
            UnitInfo info = Zone.Templates.getUnit(XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID).Clone();
            XmdsUnitData data = ((XmdsUnitProperties)info.Properties).ServerData;
            data.BaseInfo.ProType = pro;
            // The four given weights, for types 0 to 3, are padded with a trailing 0 entry.
            data.Prop.cardWeight = weights.Append(0).ToArray();
            // All five card test skills are given at level 1, so any of them can fire.
            data.CardSkills = new XmdsUnitSkillInfo();
            for (int i = 0; i < 5; i++)
            {
                data.CardSkills.UnitSkills.Add(new GameSkill(FirstCardSkill + i, XmdsSkillType.Active) { SkillLevel = 1 });
            }
            return scene.Zone.AddPlayer(info, uuid, uuid, 1, 1, 10, 10, 10, 0);
        }

        /// <summary>
        /// A hit with the default skill once its cooldown has passed; the target keeps full HP.
        /// </summary>
        private static void Hit(Scene scene, InstanceUnit attacker, InstanceUnit target)
        {
            // Full HP keeps the target alive however often a test hits it.
            target.CurrentHP = target.MaxHP;
            // One zone second passes the default skill's cooldown, so back-to-back calls each
            // land. That is still well inside Magic's 60000 ms card interval.
            scene.Zone.Update(1000);
            scene.Hit(attacker, target);
        }

        private static IJSCardSkillModule M(InstanceUnit unit) => Scene.V(unit).CardModule;

        private static int[] Hand(InstanceUnit unit)
        {
            var cards = M(unit).GetCardInterface();
            // Reads each slot's card type as an int, in hand order; an empty hand gives an empty
            // array.
            return Enumerable.Range(0, cards.GetCardNums()).Select(i => (int)cards.GetCardData(i)).ToArray();
        }

        /// <summary>
        /// Waits out the card-skill delay; the next zone step fires the pending skill.
        /// </summary>
        private static void FirePending(Scene scene)
        {
            // The delay is waited out by sleeping, not by zone time: S_TRIGGER_DLAY plus a 50 ms
            // margin, then one short zone step.
            Thread.Sleep(CYVATROCardModuleBase.S_TRIGGER_DLAY + 50);
            scene.Zone.Update(10);
        }

        [Fact]
        public void DamageEarnsCardsByTheProfessionsRateAndCooldownButCardSkillDamageEarnsNone()
        {
            var scene = Zone.NewScene();
            var never = AddCardPlayer(scene, "warrior", XmdsUnitPro.Warrior, 1, 0, 0, 0);
            var slow = AddCardPlayer(scene, "magic", XmdsUnitPro.Magic, 1, 0, 0, 0);
            var always = AddCardPlayer(scene, "taoist", XmdsUnitPro.Taoist, 1, 0, 0, 0);
            var monster = scene.AddMonster();
            // Players get the player card module and ordinary monsters the other kind; bosses get
            // a third kind, tested last.
            Assert.IsType<CYVATROPlayerCardModule>(M(always));
            Assert.IsType<CYVATROOtherCardModule>(M(monster));

            // Warrior's rate 0 earns nothing. Magic earns on its first hit, and its second, one
            // zone second later, falls inside the 60000 ms interval and earns none.
            Hit(scene, never, monster);
            Hit(scene, slow, monster);
            Hit(scene, slow, monster);
            Assert.Empty(Hand(never));
            // Only type 0 has weight, so every earned card is 0.
            Assert.Equal(new[] { 0 }, Hand(slow));

            int hp = monster.CurrentHP;
            // The card skill is cast directly: its 10 damage lands, but although Taoist earns on
            // every hit, card-skill damage earns no card.
            always.launchSkill(FirstCardSkill, new InstanceUnit.LaunchSkillParam(monster.ID));
            scene.Zone.Update(100);
            Assert.Equal(hp - 10, monster.CurrentHP);
            Assert.Empty(Hand(always));
            // Two ordinary hits then earn one card each.
            Hit(scene, always, monster);
            Hit(scene, always, monster);
            Assert.Equal(new[] { 0, 0 }, Hand(always));
        }

        [Fact]
        public void FourCardsFireTheCommonestTypesSkillLaterWithItsLayersAndFourKindsTheFifth()
        {
            var scene = Zone.NewScene();
            var player = AddCardPlayer(scene, "taoist", XmdsUnitPro.Taoist, 0, 0, 1, 0);
            var monster = scene.AddMonster();
            // Only type 2 has weight here, so the hand becomes a forced 0, one drawn card, then
            // one card per hit.
            M(player).AddCard(CardType.Card0, 1);
            // This overload adds one card drawn by weight, a 2 here, as the hand after the next
            // hit shows.
            M(player).AddCard(1, false);
            Hit(scene, player, monster);
            Assert.Equal(new[] { 0, 2, 2 }, Hand(player));
            // The fourth card fills the hand. Three 2s make type 2 the commonest, so
            // FirstCardSkill + 2 is chosen with layer 3 and the hand empties.
            Hit(scene, player, monster);

            var launch = scene.Events.Of<PlayerLaunchCardSkill>().Single();
            Assert.Equal((FirstCardSkill + 2, CardType.Card2, 3), (launch.cardSkill, launch.type, (int)launch.layer));
            Assert.Equal(new byte[] { 0, 2, 2, 2 }, launch.cardData);
            // 4 marks an empty slot; the boss test also counts shown cards as values below 4.
            Assert.Equal(new byte[] { 4, 4, 4, 4 }, scene.Events.Of<RefreshCardInfo>().Last().cardData);
            Assert.Empty(Hand(player));
            // Nothing fires at launch; the skill runs only after the trigger delay.
            Assert.Empty(CardTestSkill.Fired);
            FirePending(scene);
            var fired = CardTestSkill.Fired.Single();
            Assert.Equal((FirstCardSkill + 2, Scene.V(player), Scene.V(monster), 3), (fired.skill, fired.owner, fired.target, fired.sames));

            // 0, 1 and 3 plus the hit's 2 make four kinds, which picks the fifth skill with type
            // NONE and layer 1.
            M(player).AddCard(CardType.Card0, 1);
            M(player).AddCard(CardType.Card1, 1);
            M(player).AddCard(CardType.Card3, 1);
            Hit(scene, player, monster);
            launch = scene.Events.Of<PlayerLaunchCardSkill>().Last();
            Assert.Equal((FirstCardSkill + 4, CardType.NONE, 1), (launch.cardSkill, launch.type, (int)launch.layer));
            FirePending(scene);
            Assert.Equal((FirstCardSkill + 4, 1), (CardTestSkill.Fired.Last().skill, CardTestSkill.Fired.Last().sames));
        }

        [Fact]
        public void DrawFollowsTheWeightsWithCountedTimedAndDoubleChanges()
        {
            var scene = Zone.NewScene();
            var player = AddCardPlayer(scene, "taoist", XmdsUnitPro.Taoist, 1, 0, 0, 0);
            var monster = scene.AddMonster();
            var m = M(player);

            // Set on Null gives every type not Set itself weight 0, so only the Set type is drawn.
            m.ChangeCardWeight(CardType.NONE, CardRateChgType.Set, 0, 60000, false, 1);
            // Both Set changes carry a count of 1 as their last argument. The first hit draws 1,
            // then the count is spent and the second hit falls back to the base weights and draws
            // 0.
            m.ChangeCardWeight(CardType.Card1, CardRateChgType.Set, 100, 60000, false, 1);
            Hit(scene, player, monster);
            Hit(scene, player, monster);
            Assert.Equal(new[] { 1, 0 }, Hand(player));

            // The same Set pair in timed form, lasting 300 ms with no count; the hit right after
            // draws 3.
            m.ChangeCardWeight(CardType.NONE, CardRateChgType.Set, 0, 300, false);
            m.ChangeCardWeight(CardType.Card3, CardRateChgType.Set, 100, 300, false);
            Hit(scene, player, monster);
            // Sleeping past 300 ms ends the timed change, so type 0 again has the only weight.
            Thread.Sleep(350);
            // At full rate the Double change makes the next hit earn two type-0 cards. One
            // completes 1,0,3,0 and fires; the other stays as the new hand.
            m.ChangeCardWeight(CardType.Card0, CardRateChgType.Double, GlobalData.RATE_BASE, 60000);
            Hit(scene, player, monster);
            Assert.Equal(new byte[] { 1, 0, 3, 0 }, scene.Events.Of<PlayerLaunchCardSkill>().Single().cardData);
            Assert.Equal(new[] { 0 }, Hand(player));
        }

        [Fact]
        public void StrengtheningAddsToTheFiringSkillWithinItsTimeAndCount()
        {
            var scene = Zone.NewScene();
            var player = AddCardPlayer(scene, "taoist", XmdsUnitPro.Taoist, 1, 0, 0, 0);
            var m = M(player);
            // Card0 only, +100, usable once (last argument 1).
            m.AddNextStrengthInfo(CardType.Card0, CardStrengthenType.Dmg, 100, 0, 60000, 1);
            // Any card type, +20 for a minute with no count, so it applies to both firings.
            m.AddNextStrengthInfo(CardType.NONE, CardStrengthenType.Dmg, 20, 0, 60000);
            // Lasts 1 ms, so it has expired before the skill fires after the trigger delay.
            m.AddNextStrengthInfo(CardType.NONE, CardStrengthenType.Dmg, 3, 0, 1);
            // Another card type, which the type-0 firings here never use.
            m.AddNextStrengthInfo(CardType.Card1, CardStrengthenType.Dmg, 5000, 0, 60000);
            // Limited to magic damage, while the card skills' rows are physical.
            m.AddNextStrengthInfo(CardType.NONE, CardStrengthenType.Dmg, 7000, 0, 60000, -1, 0, DamageType.MAGIC);
            m.AddNextStrengthInfo(CardType.NONE, CardStrengthenType.Dmg, 9000, 0, 60000, -1, 5);
            // A Heal entry, which the Dmg query in TriggerCardSkill does not read.
            m.AddNextStrengthInfo(CardType.NONE, CardStrengthenType.Heal, 9000, 0, 60000);

            // Four type-0 cards fire FirstCardSkill once the delay has passed.
            m.AddCard(CardType.Card0, 4);
            FirePending(scene);
            m.AddCard(CardType.Card0, 4);
            FirePending(scene);
            // The first firing gets 100 + 20 = 120. By the second, the one-use 100 is spent and 20
            // is left.
            Assert.Equal(new[] { 120, 20 }, CardTestSkill.Fired.Select(f => f.dmg));
        }

        [Fact]
        public void TheHandClearsOnlyOutOfCombatAndNewWeightsOpenTheCards()
        {
            int valid = Cfg.CARD_OUTBATTLE_VALID_TIME;
            // With zero validity, leaving combat should clear the hand on the next slow update.
            // The config is shared, so the value is restored in finally.
            Cfg.CARD_OUTBATTLE_VALID_TIME = 0;
            try
            {
                var scene = Zone.NewScene();
                // All weights are 0, so hits earn no card.
                var player = AddCardPlayer(scene, "taoist", XmdsUnitPro.Taoist, 0, 0, 0, 0);
                var monster = scene.AddMonster();
                Hit(scene, player, monster);
                Assert.Empty(Hand(player));

                // A copy of the current properties with weight on type 1 only is sent as a
                // property event; the next hit then earns a 1.
                var props = (XmdsUnitProp)Scene.V(player).MirrorProp.Clone();
                props.cardWeight = new[] { 0, 1, 0, 0, 0 };
                Scene.V(player).ReceiveMsgR2B(new XmdsUnitPropEventB2C { Props = props });
                Hit(scene, player, monster);
                Assert.Equal(new[] { 1 }, Hand(player));

                // Two rounds of ZONE_UPDATE_SLOW ten-millisecond steps, each after a short sleep,
                // let the slow update run. The player is still in PVE combat, so the hand is kept.
                for (int i = 0; i < 2; i++)
                {
                    Thread.Sleep(5);
                    for (int j = 0; j < GlobalData.ZONE_UPDATE_SLOW; j++)
                    {
                        scene.Zone.Update(10);
                    }
                }
                Assert.Equal(BattleStatus.PVE, Scene.V(player).GetBattleStatus());
                Assert.Equal(new[] { 1 }, Hand(player));

                // The player leaves combat by hand and the same rounds run; now the hand empties
                // and clients get four empty slots.
                Scene.V(player).SetCombatState(BattleStatus.None);
                for (int i = 0; i < 2; i++)
                {
                    Thread.Sleep(5);
                    for (int j = 0; j < GlobalData.ZONE_UPDATE_SLOW; j++)
                    {
                        scene.Zone.Update(10);
                    }
                }
                Assert.Empty(Hand(player));
                Assert.Equal(new byte[] { 4, 4, 4, 4 }, scene.Events.Of<RefreshCardInfo>().Last().cardData);
            }
            finally
            {
                Cfg.CARD_OUTBATTLE_VALID_TIME = valid;
            }
        }

        [Fact]
        public void BossesDrawUniformlyWhenPlayersHitThemAndFireTheirCardSkillAtTheHitter()
        {
            var scene = Zone.NewScene();
            // A default player; the test checks only that the boss's cards fall in 0 to 3.
            var player = scene.AddPlayer();
            var boss = scene.AddMonster(BossID);
            Assert.IsType<CYVATROMonsterCardModule>(M(boss));

            // Four player hits give the boss four cards and fire its card skill.
            for (int i = 0; i < 4; i++)
            {
                Hit(scene, player, boss);
            }
            var refresh = scene.Events.Of<RefreshBossCardInfo>().Where(e => e.ObjectID == boss.ID).ToList();
            // Each card shows, then the triggered hand and the emptied one.
            Assert.Equal(new[] { 1, 2, 3, 4, 0 }, refresh.Select(e => e.cardData.Count(c => c < 4)).TakeLast(5));
            var launch = scene.Events.Of<BossTriggerCardSkill>().Single();
            Assert.Equal((boss.ID, XmdsComSrvData.BOSS_CARD_SKILLID), (launch.ObjectID, launch.cardSkill));
            Assert.All(launch.cardData, c => Assert.InRange(c, 0, 3));
            // The layer is the size of the largest group of equal cards, e.g. 2,2,0,3 gives 2.
            Assert.Equal(launch.cardData.GroupBy(c => c).Max(g => g.Count()), launch.layer);

            // Out of the boss's own reach, its card skill alone hits back: DmgRate 10000 of its
            // attack (200) on a player without defence.
            player.setPos(60, 60);
            scene.Zone.Update(100);
            // No crit, so the card skill deals exactly its 200.
            Scene.V(boss).MirrorProp.CritRate = 0;
            int hp = player.CurrentHP;
            FirePending(scene);
            // The damage lands on the player who hit the boss, even at 60,60.
            Assert.Equal(hp - 200, player.CurrentHP);
        }
    }
}
