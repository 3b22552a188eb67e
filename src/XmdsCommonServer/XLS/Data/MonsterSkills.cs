/*
 * Plain record: a MonsterID and four integer skill probabilities, each defaulting to 0.
 */
namespace XmdsCommonServer.XLS.Data
{
    public class MonsterSkills
    {
        public int MonsterID = 0;
        public int Skill1Probability = 0;
        public int Skill2Probability = 0;
        public int Skill3Probability = 0;
        public int Skill4Probability = 0;
    }
}
