/*
 * Plain record keyed by Level, holding float base values for HP, attack, defence and the crit
 * stats.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 怪物起始配置表
    public class OrigData
    {        
        public int Level;
        public float Hp;
        public float Atk;
        public float Def;
        public float CritRate;
        public float CritDamage;
        public float IgnoreDefensePer;
    }
}
