/*
 * Holds one skill entry of a unit and writes or reads it as an untagged binary record.
 * WriteExternal and ReadExternal must keep the same field order and widths: four bytes for each
 * int, one byte for the type and the flag, and eight bytes for the timestamp. A mismatch shifts
 * every later field, because the stream carries no markers to resync by.
 */
using CommonLang.IO;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// One skill of a unit as the game server sends it.
    /// </summary>
    public class GameSkill : IExternalizable
    {
        public int SkillID;
        public int SkillLevel;
        /// <summary>
        /// Sent as a single byte, so only values from 0 to 255 survive a round trip.
        /// </summary>
        public XmdsSkillType SkillType;
        public bool AutoLaunch;
        /// <summary>
        /// Time (ms) at which the skill's cooldown ends.
        /// </summary>
        public long SkillTimestampMS;
        public int SkillCDDecreasePercent;
        public int TalentSkillLevel1;
        public int TalentSkillLevel2;
        public int TalentSkillLevel3;

        public GameSkill()
        {
        }

        /// <summary>
        /// Sets only the ID. Level, type, flags and timestamps stay at their defaults of 0 or false
        /// until they are assigned.
        /// </summary>
        public GameSkill(int id)
        {
            SkillID = id;
        }

        public GameSkill(int id, XmdsSkillType type)
        {
            SkillID = id;
            SkillType = type;
        }

        public GameSkill(int id, XmdsSkillType type, bool autoLaunch)
        {
            SkillID = id;
            SkillType = type;
            AutoLaunch = autoLaunch;
        }

        public void WriteExternal(IOutputStream output)
        {
            output.PutS32(SkillID);
            output.PutS32(SkillLevel);
            output.PutU8((byte)SkillType);
            // Written as 0 or 1; the reader treats any non-zero byte as true.
            output.PutU8((byte)(AutoLaunch ? 1 : 0));
            // Kept at 64 bits because a millisecond timestamp does not fit in 32.
            output.PutS64(SkillTimestampMS);
            output.PutS32(SkillCDDecreasePercent);
            output.PutS32(TalentSkillLevel1);
            output.PutS32(TalentSkillLevel2);
            output.PutS32(TalentSkillLevel3);
        }

        public void ReadExternal(IInputStream input)
        {
            SkillID = input.GetS32();
            SkillLevel = input.GetS32();
            SkillType = (XmdsSkillType)input.GetU8();
            AutoLaunch = input.GetU8() != 0;
            SkillTimestampMS = input.GetS64();
            SkillCDDecreasePercent = input.GetS32();
            TalentSkillLevel1 = input.GetS32();
            TalentSkillLevel2 = input.GetS32();
            TalentSkillLevel3 = input.GetS32();
        }
    }
}
