/*
 * Plain name/value pair: a string ParamName with a float ParamValue.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 怪物属性配置表
    public class MonsterDataConfig
    {
        public string ParamName;
        public float ParamValue;
    }
}
