/*
 * Loads skill rows from a workbook into memory and answers lookups. The constructor reads the file
 * bytes, opens the workbook and passes each of the four recognised sheets to LoadSheet. LoadSheet
 * parses every row with XmdsSkillData.Init, passes talent and break-shield values to
 * XmdsGlobalData and indexes the row by SkillID. Rows of the MonsterSkillValue sheet are also
 * sorted by SkillExt into the common boss active and passive pools that the random pickers draw
 * from. Any load failure is rethrown with the sheet name and the position of the failing row.
 */
using CommonLang;
using NPOI.SS.UserModel;
using System;
using System.IO;
using System.Linq;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.XLS.Data;

namespace XmdsCommonServer.XLS
{
    public class XLSSkillCfgLoader : XLSLoader
    {
        public const string ACTOR_NAME = "SkillValue";
        public const string MONSTER_SKILL = "MonsterSkillValue";
        public const string PET_SKILL = "PetSkill";
        public const string CARD_SKILL = "CardSkill";

        // 读取之后的技能数据
        // [SkillID,[Attribute,Value]]
        private readonly HashMap<int, XmdsSkillData> SkillDatas = new HashMap<int, XmdsSkillData>();


        /// <summary>
        /// 目前仅提供魔塔这边使用，给boss挂的技能 处理
        /// 使用SkillData表中的SkillExt字段
        /// </summary>
        private XmdsSkillData[] bossComActiveSkill = null;
        /// <summary>
        /// Both pools stay null until the MonsterSkillValue sheet is loaded. Without that sheet the
        /// count methods throw NullReferenceException, and the random pickers log the error and
        /// return null.
        /// </summary>
        private XmdsSkillData[] bossComPassiveSkill = null;

        public XLSSkillCfgLoader(string path)
        {
            // 读取技能配置
            var data = CommonLang.IO.Resource.LoadData(path);

            if (data == null)
            {
                throw new Exception("Can not read xls file : " + path);
            }

            // 加载xls
            using (var ms = new MemoryStream(data))
            {
                IWorkbook workbook = null;

                // The ".xlsx" test must come first because ".xls" is also a substring of ".xlsx".
                // A path matching neither leaves workbook null, and the loop below then throws
                // NullReferenceException.
                if (path.Contains(".xlsx"))
                {
                    workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(ms);
                }
                else if (path.Contains(".xls"))
                {
                    workbook = new NPOI.HSSF.UserModel.HSSFWorkbook(ms);
                }

                for (var i = 0; i < workbook.NumberOfSheets; i++)
                {
                    var sheet = workbook.GetSheetAt(i);

                    // 跳过不知道的Sheet
                    if (!(sheet.SheetName == ACTOR_NAME || sheet.SheetName == MONSTER_SKILL || sheet.SheetName == PET_SKILL) && sheet.SheetName != CARD_SKILL)
                    {
                        // Sheets other than SkillValue, MonsterSkillValue, PetSkill and CardSkill
                        // are ignored; all four feed the same SkillDatas map.
                        continue;
                    }

                    try
                    {
                        // Only the CardSkill sheet gets the card flag, which overrides SkillType
                        // for its rows.
                        LoadSheet(sheet, sheet.SheetName == CARD_SKILL);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(
                            string.Format(
                                "XLSSkillCfgLoader 初始化技能配置错误SheetName = {0},Error = {1}",
                                sheet.SheetName,
                                e.ToString()));
                    }
                }
            }

            log.Info("XLSSkillCfgLoader 初始化技能配置完成.");
        }

        /// <summary>
        /// 实现读取表结构
        /// </summary>
        private void LoadSheet(ISheet sheet, bool isCardSKill)
        {
            // Counts the rows already stored, so in an error message it is the 0-based position of
            // the failing row in the loaded list, not the sheet row number.
            var rowIndex = 0;
            try
            {
                // Temporary maps keyed by SkillID; they replace the pools only after every row of
                // the sheet has loaded.
                var bossComActiveSkillTemp = new HashMap<int, XmdsSkillData>();
                var bossComPassiveSkillTemp = new HashMap<int, XmdsSkillData>();

                bool isBoss = sheet.SheetName == MONSTER_SKILL;

                var list = LoadSheet<XmdsSkillData>(sheet, 1, 3);
                foreach (var data in list)
                {
                    data.Init();
                    // GetParamValue would throw for a missing TalentData slot, so it is called
                    // only when Init parsed that column.
                    if (data.TalentData != null && data.TalentData.Length > 0)
                        Plugin.Base.XmdsGlobalData.PutTalentData(data.SkillID, data.GetParamValue(XmdsSkillData.XmdsSkillDataKey.TalentData));
                    // BreakShieldValue is passed on for every row, including a value of 0.
                    Plugin.Base.XmdsGlobalData.PutSkillBreakShieldValue(data.SkillID, data.BreakShieldValue);

                    if (isCardSKill)
                        data.SkillType = (int)XmdsSkillType.CARD;

                    SkillDatas.Add(data.SkillID, data);
                    rowIndex++;

                    if (isBoss)
                    {
                        // Boss配强制配置的主动/被动技能
                        if ((int)XmdsSkillData.XmdsSkillExtKey.BossComActiveSkill == data.SkillExt)
                        {
                            bossComActiveSkillTemp.Add(data.SkillID, data);
                        }
                        else if ((int)XmdsSkillData.XmdsSkillExtKey.BossComPassiveSkill == data.SkillExt)
                        {
                            bossComPassiveSkillTemp.Add(data.SkillID, data);
                        }
                    }
                }

                if (isBoss)
                {
                    this.bossComActiveSkill = bossComActiveSkillTemp.Values.ToArray();
                    this.bossComPassiveSkill = bossComPassiveSkillTemp.Values.ToArray();
                }
            }
            catch (Exception e)
            {
                throw new Exception(
                    string.Format(
                        "XLSSkillCfgLoader Error : index  = {0} Error = {1}",
                        rowIndex,
                        e.ToString()));
            }

            log.Info(string.Format("loadSheet【{0}】Complete", sheet.SheetName));
        }


        /// <summary>
        /// 取得技能值
        /// </summary>
        public XmdsSkillData GetSkillData(int skillid)
        {
            // Returns null for an unknown skill ID.
            XmdsSkillData value = null;
            SkillDatas.TryGetValue(skillid, out value);
            return value;
        }

        public int GetBossComActiveNum()
        {
            return this.bossComActiveSkill.Length;
        }

        public int GetBossComPassiveNum()
        {
            return this.bossComPassiveSkill.Length;
        }


        /// <summary>
        /// Draws uniformly from the whole active pool, with repeats allowed; an empty pool gives
        /// null.
        /// </summary>
        public XmdsSkillData GetBossRandomActiveSkill(Random random)
        {
            XmdsSkillData skill = null;
            try
            {
                if (this.bossComActiveSkill.Length == 0)
                {
                    return null;
                }

                int index = random.Next(bossComActiveSkill.Length);

                skill = this.bossComActiveSkill[index];
            }
            catch(Exception ex)
            {
                log.Error(string.Format("GetBossRandomActiveSkill catch - {0}", ex));
            }

            return skill;
        }

        public XmdsSkillData GetBossRandomPassiveSkill(Random random, XmdsSkillData[] hasList)
        {
            XmdsSkillData skill = null;
            int index = 0;
            try
            {
                if (this.bossComPassiveSkill.Length == 0)
                {
                    return null;
                }

                // Up to ten draws, because the pre-decrement runs the body for maxCircle 9 down to
                // 0. With a pool of 3 where 2 are already in hasList, each draw succeeds with
                // chance 1/3, and null comes back if all ten fail.
                int maxCircle = 10;
                while ((--maxCircle) >= 0)
                {
                    index = random.Next(bossComPassiveSkill.Length);
                    skill = bossComPassiveSkill[index];

                    // hasList is scanned only up to its first null entry. A null hasList itself
                    // throws here and is caught below, giving null.
                    foreach (XmdsSkillData other in hasList)
                    {
                        if (other == null)
                        {
                            break;
                        }

                        if (other.SkillID == skill.SkillID)
                        {
                            skill = null;
                            break;
                        }
                    }


                    if (skill != null)
                    {
                        break;

                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the hasList length, the pool size and the last index before returning null.
                log.Error(string.Concat("GetBossRandomPassiveSkill catch - ", hasList == null ? "null" : "序列：" + hasList.Length, 
                    ", 技能数：", this.bossComPassiveSkill?.Length, ", 随机index: ", index, ", e: ", ex));
                skill = null;
            }

            return skill;
        }
    }
}
