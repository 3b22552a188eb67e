/*
 * Plain record keyed by Mon_Type with float ratios for attack, defence, HP, crit, crit damage and
 * IgnoreDef.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 怪物属性配置表
    public class UserDefineConfig
    {
        public int Mon_Type;
        public float Atk_Ratio;
        public float Def_Ratio;
        public float HP_Ratio;
        public float Crit_Ratio;
        public float CritDamage_Ratio;
        public float IgnoreDef_Ratio;
    }
}
