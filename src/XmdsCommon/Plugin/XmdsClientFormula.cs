/*
 * Implements every IFormula hook as a virtual method with a pass-through result. OnHit returns the
 * attack's own value, each Try and Trigger method answers true and sets its out values to null,
 * and each notification hook does nothing. Ref parameters are never changed here, so callers get
 * back the template, start point or name they passed in. A subclass overrides only the hooks it
 * needs, and the rest keep this neutral behaviour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonLang.Concurrent;
using CommonLang.Log;
using CommonLang.XCSV;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Formula shared by client and server: the engine's hooks with neutral defaults (hits deal the
    /// attack's damage, every launch, buff and summon is allowed). The server formula overrides them.
    /// </summary>
    public class XmdsClientFormula : IFormula
    {
        public XmdsClientFormula()
        {
        }

        public virtual void BindLogger(Logger log)
        {
        }

        public virtual void OnEditorSaving(EditorTemplatesData datas, DirectoryInfo data_root, List<FileInfo> savedfiles, AtomicFloat progress_percent)
        {
        }

        public virtual void OnEditorPluginSaved(EditorTemplatesData datas, List<XCSVMeta> xls2csv, List<FileInfo> savedfiles, AtomicFloat progress_percent)
        {
        }

        /// <summary>
        /// Shared start of the plug-in, run once the templates are loaded.
        /// </summary>
        public virtual void InitPluginsData(EditorTemplates data_root)
        {
        }

        /// <summary>
        /// Needs a non-null source with a non-null Attack. The value passes through unchanged, so
        /// an Attack of 800 deals exactly 800 damage, with no defence, crit or element applied.
        /// </summary>
        public virtual int OnHit(InstanceUnit attacker, AttackSource source, InstanceUnit target)
        {
            return source.Attack.Attack;
        }

        public virtual void OnUnitDead(InstanceUnit target, InstanceUnit killer)
        {
        }

        public virtual void OnUnitRemoved(InstanceUnit unit)
        {
        }

        public virtual void OnTriggerStart(InstanceUnit unit, InstanceUnit.TriggerState trigger, InstanceUnit target)
        {
        }

        public virtual void OnUnitHandleNetMessage(InstanceUnit unit, ObjectAction action)
        {
        }

        public virtual void OnBuffBegin(InstanceUnit unit, InstanceUnit.BuffState buff, InstanceUnit sender)
        {
        }

        public virtual void OnBuffUpdate(InstanceUnit unit, InstanceUnit.BuffState buff, int time)
        {
        }

        public virtual void OnBuffEnd(InstanceUnit unit, InstanceUnit.BuffState buff, string result, bool replace)
        {
        }

        /// <summary>
        /// Returns true with param left as given, so the launch proceeds with the caller's own
        /// target and settings.
        /// </summary>
        public virtual bool TryLaunchSkill(InstanceUnit unit, InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            return true;
        }

        /// <summary>
        /// Pet skill triggers are always accepted here, with param left unchanged.
        /// </summary>
        public virtual bool TriggerPetSkill(InstanceUnit unit, InstanceUnit.SkillState skill, ref InstanceUnit.LaunchSkillParam param)
        {
            return true;
        }

        /// <summary>
        /// With createData null and spell, startX and startY left unchanged, the spell is built
        /// from the caller's template at the caller's start point.
        /// </summary>
        public virtual bool TryLaunchSpell(InstanceUnit launcher, LaunchSpell launch, ref SpellTemplate spell, out CYVATROCreateSpellData createData, ref float startX, ref float startY)
        {
            createData = null;
            return true;
        }

        /// <summary>
        /// The tag is null and the buff template stays the one passed in, so the buff is added as
        /// it stands.
        /// </summary>
        public virtual bool TryAddBuff(InstanceUnit unit, InstanceUnit sender, ref BuffTemplate buff, out Object tag)
        {
            tag = null;
            return true;
        }

        public virtual void SendAddBuffEvent(InstanceUnit unit, InstanceUnit sender, BuffTemplate buff)
        {
        }

        /// <summary>
        /// summonUnit and name come back as passed, so the summoned unit uses the caller's template
        /// and name.
        /// </summary>
        public virtual bool TrySummonUnit(InstanceUnit owner, SummonUnit summon, ref UnitInfo summonUnit, ref string name)
        {
            return true;
        }

        public virtual void OnUpdateTriggerSkill(InstanceUnit unit, int intervalMS, bool slowRefresh)
        {
        }
    }
}
