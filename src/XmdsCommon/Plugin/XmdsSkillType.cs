namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Kind of a skill; the byte value is the SkillType column of SkillData.xlsx (CardSkill rows are 6).
    /// </summary>
    public enum XmdsSkillType : byte
    {
        BaseSkill = 1,
        Active = 2,
        NonAutoActiveSkill = 3,
        Passive = 4,
        Self = 5,
        CARD = 6,
        SN3 = 7,
        SN4 = 8,
        XmdsSkillType_MasterPassive = 9,
        XmdsSkillType_PetSkill = 10,
        Npc = 11,
        BATToBullet = 12,
        ContractSpellProgress = 13,
        XMDS_SAVAGE = 14,
        XMDS_HEAVY_STRIKE = 15,
        XMDS_SKILL_BOSS_SPECIAL = 16,
    }
}
