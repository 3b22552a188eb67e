// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Data;
using CommonAI.Zone.Instance;

namespace CommonAI.Zone.Formula
{
    /// <summary>
    /// The plug-in's side of a unit (InstanceUnit.Virtual), made by the zone factory.
    /// </summary>
    public interface IVirtualUnit
    {
        /// <summary>
        /// Right after the unit is made; the engine then creates its hate system.
        /// </summary>
        void OnInit(InstanceUnit unit, bool pointLv);

        void OnDispose(InstanceUnit owner);

        int GetMaType();
        bool IsBoss();
        bool IsInSafeArea();
        uint GetMasterID();
        InstanceUnit GetMasterUnit();
        PKMode GetCurPKMode();
        PKLevel GetCurPKLevel();
        int GetForceID();
        string GetGuildID();
        int GetServerID();
        bool IsGuildMember(string id);
        bool IsServerMember(int id);
        bool IsAllies(IVirtualUnit target, bool includeSelf = true, bool onlyForTeam = false);
        void StartRecoverMP(bool reset = false);
        void SetCombatState(BattleStatus value, byte reason = 0, string pvpTriggerPlayerId = "");
        BattleStatus GetBattleStatus();
        bool IsInPVP();
        bool IsInPVE();
        bool ChangeSkill(int oldSkillID, int newSkillID, SkillLevelData skillData);
        int GetPetTalentAddition(UnitFateType type);
        bool LaunchSkillCheckTalentInfo(InstanceUnit.SkillState skill);
        void doEvent(CYVATROCustomOpType value);
    }
}
