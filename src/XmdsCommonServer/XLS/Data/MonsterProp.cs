/*
 * Plain record keyed by Mon_Level and Mon_Type, holding integer HP, attack, defence, crit and
 * IgnoreDefensePer values.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 怪物属性配置表
    public class MonsterProp
    {
        public int Mon_Level;
        public int Mon_Type;
        public int MaxHP;
        public int Attack;
        public int Def;
        public int CritRate;
        public int CritDamage;
        public int IgnoreDefensePer;
    }
}
