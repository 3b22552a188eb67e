/*
 * Plain record keyed by Tower_Floor, with float ratios for HP, attack, defence, crit, crit damage
 * and IgnoreDef plus an integer TowMon_Lv.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 魔塔内的怪物数据系数
    public class TowerMonsterRatio
    {
        // 魔塔层数
        public int Tower_Floor;
        public float TowMon_Hp_Ratio;
        public float TowMon_Atk_Ratio;
        public float TowMon_Def_Ratio;
        public float TowMon_Crit_Ratio;
        public float TowMon_CritDamage_Ratio;
        public float TowMon_IgnoreDef_Ratio;
        public int TowMon_Lv;
    }
}
