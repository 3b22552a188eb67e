/*
 * Plain record with no behavior: a GBoss_Lv key and float fields for HP, attack, defence, crit,
 * crit damage and IgnoreDef.
 */
namespace XmdsCommonServer.XLS.Data
{
    public class GuildBossRatio
    {
        public int GBoss_Lv;
        public float GBoss_Hp_Ratio;
        public float GBoss_Atk_Ratio;
        public float GBoss_Def_Ratio;
        public float GBoss_Crit_Ratio;
        public float GBoss_CritDamage_Ratio;
        public float GBoss_IgnoreDef_Ratio;
    }
}
