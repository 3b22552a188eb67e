using CommonAI.Zone.Formula;
using CommonLang.IO;
using XmdsCommonServer.Message;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using Xunit;

namespace XmdsCommonServer.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartUpFillsTheTablesAndRegistersTheDefaultSkill()
        {
            Zone.Start();
            var data = XmdsDataMgr.GetInstance();
            Assert.NotNull(data.GetMonsterData("Normal-World", Zone.MonsterID, null));
            Assert.NotNull(data.GetXmdsSkillData(XmdsBattleSkill.DefaultSkillScriptID));
            Assert.NotNull(data.GetNPCData(2001, 0));
            Assert.False(string.IsNullOrEmpty(data.GetRanomName()));
            Assert.Contains(1003, data.GetMountainKings());
            Assert.NotNull(XmdsBattleSkill.mDefDamgageHandler);
            Assert.IsType<XmdsFormula>(TemplateManagerFormula());
        }

        private static IFormula TemplateManagerFormula() => CommonAI.Zone.TemplateManager.Formula;

        [Fact]
        public void StartUpWithoutAWorkbookFailsWithTheLoadersMessage()
        {
            Zone.Start();
            string empty = System.IO.Directory.CreateTempSubdirectory().FullName;
            var e = Assert.ThrowsAny<System.Exception>(() => new XmdsFormula().InitPluginsData(new CommonAI.Zone.ZoneEditor.EditorTemplates(empty, new CommonAI.Zone.TemplateManager())));
            Assert.Contains("Can not read xls file", e.Message);
            Assert.Contains("Monster.xlsx", e.Message);
        }

        [Fact]
        public void HitThroughTheZoneLowersHPByTheDamageAndKills()
        {
            var scene = Zone.NewScene();
            var player = scene.AddPlayer();
            var monster = scene.AddMonster();
            Assert.Equal(1000, monster.MaxHP);

            var source = new AttackSource(Zone.DefaultSkill.Attack);
            int damage = Zone.Factory.Formula.OnHit(player, source, monster);
            Assert.True(damage > 0);

            int hp = monster.CurrentHP;
            scene.Hit(player, monster);
            Assert.True(monster.CurrentHP < hp);

            CommonAI.Zone.Instance.InstanceUnit killer = null;
            monster.OnDead += (u, k) => killer = k;
            for (int i = 0; i < 50 && !monster.IsDead(); i++)
            {
                scene.Zone.Update(1000);
                scene.Hit(player, monster);
            }
            Assert.True(monster.IsDead());
            Assert.Same(player, killer);
        }

        [Fact]
        public void MessageToTheGameServerReadsBackFieldByField()
        {
            var sent = new KillBossEventB2R { PlayerUUID = "p1", instanceId = "zone-7" };
            var output = new OutputStream();
            sent.WriteExternal(output);
            var read = new KillBossEventB2R();
            read.ReadExternal(new InputStream(output.ToArray()));
            Assert.Equal("p1", read.PlayerUUID);
            Assert.Equal("zone-7", read.instanceId);
        }
    }
}
