// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using System.IO;
using CommonAI.Data;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonLang.Concurrent;
using CommonLang.Log;
using CommonLang.XCSV;

namespace CommonAI.Zone.Formula
{
    /// <summary>
    /// The plug-in's battle hooks. The engine calls them where the matching thing happens.
    /// </summary>
    public interface IFormula
    {
        void BindLogger(Logger log);

        void OnEditorSaving(EditorTemplatesData datas, DirectoryInfo data_root, List<FileInfo> savedfiles, AtomicFloat progress_percent);

        void OnEditorPluginSaved(EditorTemplatesData datas, List<XCSVMeta> xls2csv, List<FileInfo> savedfiles, AtomicFloat progress_percent);

        /// <summary>
        /// Once, after the templates of a data root are loaded.
        /// </summary>
        void InitPluginsData(EditorTemplates data_root);

        /// <summary>
        /// An attack reaches target; returns the HP the target loses (negative heals).
        /// </summary>
        int OnHit(InstanceUnit attacker, AttackSource source, InstanceUnit target);

        /// <summary>
        /// Target's HP reached 0; killer may be null.
        /// </summary>
        void OnUnitDead(InstanceUnit target, InstanceUnit killer);

        void OnUnitRemoved(InstanceUnit unit);

        void OnTriggerStart(InstanceUnit unit, InstanceUnit.TriggerState trigger, InstanceUnit target);

        void OnUnitHandleNetMessage(InstanceUnit unit, ObjectAction action);

        void OnBuffBegin(InstanceUnit unit, InstanceUnit.BuffState buff, InstanceUnit sender);

        void OnBuffUpdate(InstanceUnit unit, InstanceUnit.BuffState buff, int time);

        void OnBuffEnd(InstanceUnit unit, InstanceUnit.BuffState buff, string result, bool replace);

        /// <summary>
        /// False stops the launch.
        /// </summary>
        bool TryLaunchSkill(InstanceUnit unit, InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param);

        bool TriggerPetSkill(InstanceUnit unit, InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param);

        bool TryLaunchSpell(InstanceUnit launcher, LaunchSpell launch, ref SpellTemplate spell, out CYVATROCreateSpellData createData, ref float startX, ref float startY);

        /// <summary>
        /// False stops the buff; tag is kept in the buff's state.
        /// </summary>
        bool TryAddBuff(InstanceUnit unit, InstanceUnit sender, ref BuffTemplate buff, out Object tag);

        void SendAddBuffEvent(InstanceUnit unit, InstanceUnit sender, BuffTemplate buff);

        bool TrySummonUnit(InstanceUnit owner, SummonUnit summon, ref UnitInfo summonUnit, ref string name);

        /// <summary>
        /// Every zone update, for every unit.
        /// </summary>
        void OnUpdateTriggerSkill(InstanceUnit unit, int intervalMS, bool slowRefresh);
    }
}
