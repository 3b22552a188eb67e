// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonAI.Zone
{
    /// <summary>
    /// Unit template.
    /// </summary>
    public class UnitInfo : ITemplateData
    {
        public enum UnitType
        {
            TYPE_NPC,
            TYPE_PET,
            TYPE_SUMMON,
            TYPE_MONSTER,
            TYPE_PLAYER,
            TYPE_Dynamic,
            Guard,
            NPC_Quest,
        }

        public int ID;
        public string Name;
        public string UserTag;
        public object Properties;
        public UnitType UType;
        public float MoveSpeedSEC;
        public float GuardRange;
        public float GuardRangeLimit;
        public int GuardRangeGroup;
        public bool IsRandomName;
        public LaunchSkill BaseSkillID;
        public List<LaunchSkill> Skills = new List<LaunchSkill>();
        public string[] Attributes;
        public SummonType SumType;
        public int LifeTimeMS;
        public int UnitPos;

        public int TemplateID
        {
            get { return ID; }
        }

        /// <summary>
        /// Each unit added to a zone gets its own copy; Properties is cloned too when it can be.
        /// </summary>
        public UnitInfo Clone()
        {
            UnitInfo ret = (UnitInfo)MemberwiseClone();
            ICloneable props = Properties as ICloneable;
            if (props != null)
            {
                ret.Properties = props.Clone();
            }
            return ret;
        }
    }
}
