/*
 * Plain record of an NPC's ID, name, title and level.
 */
namespace XmdsCommonServer.XLS.Data
{
    public class NPCData
    {
        public int NpcID = 0;
        public string Name = null;
        public string Title = null;
        public int Level = 0;
    }
}
