/*
 * Reads a CSV of formula rows into a static table keyed by formula ID and answers lookups by
 * formula ID and one-based level. Each row's brace-wrapped comma list becomes a map from
 * zero-based position to integer. Init must run before Instance or GetXmdsSkillData is used,
 * because it sets both the singleton and the shared table. A lookup with an unknown ID or level is
 * logged and returns 0.
 */
using CommonLang;
using CommonLang.IO;
using CommonAI.ZoneClient;
using CommonLang.XCSV;
using System;
using System.Collections.Generic;

namespace XmdsCommonServer.Plugin.XmdsSkillTemplate
{
    public class XmdsSkillDataMgr
    {
        private const string FILE_PATH = @"/data_config/skill_config.csv";

        private static XmdsSkillDataMgr mInstance;

        private static Dictionary<int, Dictionary<int, int>> mSkillData;

        public static XmdsSkillDataMgr Instance
        {
            get { return mInstance; }
        }

        public static void Init(string rootPath)
        {
            // The instance is not kept here; the private constructor stores itself in mInstance.
            new XmdsSkillDataMgr();
            InitData(rootPath);
        }

        private XmdsSkillDataMgr()
        {
            mInstance = this;
        }

        private static void InitData(string path)
        {
            mSkillData = InitSkillConfig(Resource.FormatPath(path + FILE_PATH));
        }

        private static Dictionary<int, Dictionary<int, int>> InitSkillConfig(string path)
        {
            string strText = Resource.LoadAllText(path);
            List<SkillConfigLine> list = CsvParser.LoadCSVObjectList<SkillConfigLine>(strText, 0, 0, ',', ',');
            Dictionary<int, Dictionary<int, int>> skillConfig = new Dictionary<int, Dictionary<int, int>>();
            foreach (SkillConfigLine line in list)
            {
                // Rows lacking ID or VALUE are skipped. A repeated ID makes Add throw, which stops
                // the whole load.
                if (line.ID != null && line.VALUE != null)
                    skillConfig.Add(int.Parse(line.ID), DictoryParserValue(line.VALUE));
            }
            return skillConfig;
        }

        private static Dictionary<int, int> DictoryParserValue(string content)
        {
            Dictionary<int, int> dictory = new Dictionary<int, int>();
            // Braces become spaces, which int.Parse tolerates, so "{3,5,8}" becomes " 3,5,8 " and
            // then {0:3, 1:5, 2:8}. An empty element such as a trailing comma makes int.Parse
            // throw.
            content = content.Replace('{', ' ');
            content = content.Replace('}', ' ');
            string[] values = content.Split(',');
            if (values != null)
            {
                int value = 0;
                int length = values.Length;
                for (int i = 0; i < length; i++)
                {
                    value = 0;
                    value = int.Parse(values[i]);
                    dictory.Add(i, value);
                }
            }
            return dictory;
        }

        public int GetXmdsSkillData(int formualID, int lv)
        {
            Dictionary<int, int> levelValues = null;
            int value = 0;
            if (mSkillData.TryGetValue(formualID, out levelValues))
            {
                // Levels are one-based against zero-based keys: with the list {3,5,8}, lv 2 reads
                // key 1 and returns 5, and lv 4 finds nothing and falls through to return 0.
                if (levelValues.TryGetValue(lv - 1, out value))
                    return value;
                else
                    XmdsVirtual.FormatLog("GetXmdsSkillData Error:公式ID = {0}等级 = {1}", formualID, lv);

            }
            else
                XmdsVirtual.FormatLog("GetXmdsSkillData Error:公式ID = {0}等级 = {1}", formualID, lv);
            return 0;
           
        }

        internal class SkillConfigLine
        {
            public string ID = null;
            public string VALUE = null;
        }

    }
}
