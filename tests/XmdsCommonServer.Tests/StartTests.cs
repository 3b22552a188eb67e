/*
 * Checks server start-up and a few basic round trips. Zone.Start fills XmdsDataMgr's tables and
 * installs the default skill script, its damage handler and XmdsFormula as the template manager's
 * formula. Loading from an empty folder must fail with the loader's own message. The remaining
 * tests cover a hit through the zone lowering HP and killing, the sheet loader mapping header
 * names to MonsterData fields, and a message to the game server reading back field by field.
 */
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
            // Start-up installs XmdsFormula as the static formula of the template manager.
            Assert.IsType<XmdsFormula>(TemplateManagerFormula());
        }

        private static IFormula TemplateManagerFormula() => CommonAI.Zone.TemplateManager.Formula;

        [Fact]
        public void StartUpWithoutAWorkbookFailsWithTheLoadersMessage()
        {
            Zone.Start();
            // A fresh, empty temporary folder, so no workbook can be found.
            string empty = System.IO.Directory.CreateTempSubdirectory().FullName;
            var e = Assert.ThrowsAny<System.Exception>(() => new XmdsFormula().InitPluginsData(new CommonAI.Zone.ZoneEditor.EditorTemplates(empty, new CommonAI.Zone.TemplateManager())));
            Assert.Contains("Can not read xls file", e.Message);
            // The message must carry both the loader's text and the missing workbook's name.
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
            // The damage the formula reports for one hit of the default skill's attack must be
            // positive.
            int damage = Zone.Factory.Formula.OnHit(player, source, monster);
            Assert.True(damage > 0);

            int hp = monster.CurrentHP;
            scene.Hit(player, monster);
            Assert.True(monster.CurrentHP < hp);

            CommonAI.Zone.Instance.InstanceUnit killer = null;
            monster.OnDead += (u, k) => killer = k;
            // Capped at 50 rounds of a 1000 ms update and a hit, so a monster that never dies
            // fails the assert instead of looping forever.
            for (int i = 0; i < 50 && !monster.IsDead(); i++)
            {
                scene.Zone.Update(1000);
                scene.Hit(player, monster);
            }
            Assert.True(monster.IsDead());
            // OnDead hands over the killing unit, which must be the attacking player.
            Assert.Same(player, killer);
        }

        [Fact]
        public void SheetRowsReadTextNumbersEnumsAndEmptyCells()
        {
            var book = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var sheet = book.CreateSheet("Monster");
            string[] head = { "ID", "Name", "Level", "FateType" };
            // Header names sit in row index 1 and data rows start at index 3; row 2 is not
            // created.
            var header = sheet.CreateRow(1);
            for (int i = 0; i < head.Length; i++)
            {
                header.CreateCell(i).SetCellValue(head[i]);
            }
            var row = sheet.CreateRow(3);
            row.CreateCell(0).SetCellValue(7);
            row.CreateCell(1).SetCellValue("Wolf");
            // A number stored as text still loads: "12" becomes Level 12.
            row.CreateCell(2).SetCellValue("12");
            // An empty cell leaves the enum at its default value.
            row.CreateCell(3).SetCellValue("");
            var second = sheet.CreateRow(4);
            // The second row's ID is text "8", and its Name and Level cells are missing.
            second.CreateCell(0).SetCellValue("8");
            second.CreateCell(3).SetCellValue("2");

            var rows = XmdsCommonServer.XLS.XLSLoader.LoadSheet<XmdsCommonServer.XLS.Data.MonsterData>(sheet);
            Assert.Equal(2, rows.Count);
            Assert.Equal((7, "Wolf", 12, default(CommonAI.Data.UnitFateType)), (rows[0].ID, rows[0].Name, rows[0].Level, rows[0].FateType));
            // The text "2" in the enum column loads as UnitFateType value 2.
            Assert.Equal((8, (CommonAI.Data.UnitFateType)2), (rows[1].ID, rows[1].FateType));
        }

        [Fact]
        public void MessageToTheGameServerReadsBackFieldByField()
        {
            var sent = new KillBossEventB2R { PlayerUUID = "p1", instanceId = "zone-7" };
            var output = new OutputStream();
            // WriteExternal and ReadExternal must keep the same field order for the values to come
            // back.
            sent.WriteExternal(output);
            var read = new KillBossEventB2R();
            read.ReadExternal(new InputStream(output.ToArray()));
            Assert.Equal("p1", read.PlayerUUID);
            Assert.Equal("zone-7", read.instanceId);
        }
    }
}
