/*
 * Plain record with no behavior: a Mon_Type key plus float fields for HP, Atk, Def and DM, one set
 * each for Normal and Hard.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 怪物属性配置表
    public class DungeonMonsterRatio
    {
        public int Mon_Type;
        public float Normal_Hp_Ratio;
        public float Normal_Atk_Ratio;
        public float Normal_Def_Ratio;
        public float Normal_DM_Ratio;
        public float Hard_Hp_Ratio;
        public float Hard_Atk_Ratio;
        public float Hard_Def_Ratio;
        public float Hard_DM_Ratio;
    }
}
