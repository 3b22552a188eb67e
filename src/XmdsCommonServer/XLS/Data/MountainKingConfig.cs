/*
 * Plain record pairing an integer ID with a MapId string.
 */
namespace XmdsCommonServer.XLS.Data
{
    // 山大王玩法配置配置表
    public class MountainKingConfig
    {
        public int ID;
        public string MapId;
    }
}
