/*
 * Sets up the game engine once per test run and lets tests spawn and drive units in scenes.
 * Zone.Start runs the first time NewScene is called. It registers the default skill, the player
 * template and monster 1001, installs the factory and formula on TemplateManager, and loads
 * plug-in data from the repository's data folder, found relative to this source file. Scene wraps
 * an EditorScene together with an Events listener that records every zone event. Its helpers add
 * players, monsters and summons and land a default-skill hit. Templates and the started flag are
 * static and shared by all tests, which is why test parallelization is turned off for the
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XmdsCommonServer.Tests
{
    /// <summary>
    /// Does the engine's part once per test run, as example/ZoneHost does: templates made in code,
    /// the factory, and the plug-in's start over the repository's data folder.
    /// </summary>
    public static class Zone
    {
        public const int MonsterID = 1001;
        public static readonly string DataRoot = FindDataRoot();
        public static readonly TemplateManager Templates = new TemplateManager();
        public static readonly XmdsZoneServerFactory Factory = new XmdsZoneServerFactory();
        /// <summary>
        /// Set once and never reset, so templates and plug-in data are built only once per process.
        /// </summary>
        private static bool sStarted;

        public static SkillTemplate DefaultSkill => Templates.getSkill(XmdsBattleSkill.DefaultSkillScriptID);

        public static void Start()
        {
            if (sStarted)
            {
                return;
            }
            sStarted = true;
            // The default skill is registered first because the player template and every monster
            // template refer to it by ID.
            AddSkill(XmdsBattleSkill.DefaultSkillScriptID, 1000);
            var player = new UnitInfo { ID = XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID, Name = "Player", UType = UnitInfo.UnitType.TYPE_PLAYER, MoveSpeedSEC = 5, Properties = new XmdsUnitProperties() };
            var data = ((XmdsUnitProperties)player.Properties).ServerData;
            data.Prop.BaseMaxHP = 5000;
            data.Prop.BaseAttack = 800;
            data.Skills = new XmdsUnitSkillInfo();
            data.Skills.UnitSkills.Add(new GameSkill(XmdsBattleSkill.DefaultSkillScriptID) { SkillLevel = 1, SkillType = XmdsSkillType.BaseSkill });
            Templates.Units.Add(player.ID, player);
            AddMonsterTemplate(MonsterID, UnitInfo.UnitType.TYPE_MONSTER);
            // The factory and formula are installed on TemplateManager before InitPluginsData
            // reads the data root and the templates.
            TemplateManager.Factory = Factory;
            TemplateManager.Formula = Factory.Formula;
            Factory.Formula.InitPluginsData(new EditorTemplates(DataRoot, Templates));
        }

        public static SkillTemplate AddSkill(int id, int coolDownMS, XmdsSkillType type = XmdsSkillType.Active)
        {
            // Every skill made here has an attack range of 5. Assigning through the indexer means
            // registering the same ID again replaces the old skill.
            var skill = new SkillTemplate { ID = id, CoolDownMS = coolDownMS, AttackRange = 5, Properties = new XmdsSkillProperties { SkillType = type } };
            skill.Attack.Properties = new XmdsAttackProperties { SkillTemplateID = id };
            Templates.Skills[id] = skill;
            return skill;
        }

        public static UnitInfo AddMonsterTemplate(int id, UnitInfo.UnitType type)
        {
            // LoadDataConfig marks the unit for setup from data_config. The template name is
            // "Monster" plus the ID, for example "Monster2099".
            var info = new UnitInfo { ID = id, Name = "Monster" + id, UType = type, MoveSpeedSEC = 3, BaseSkillID = new LaunchSkill { SkillID = XmdsBattleSkill.DefaultSkillScriptID }, Properties = new XmdsUnitProperties { LoadDataConfig = true } };
            Templates.Units[id] = info;
            return info;
        }

        public static Scene NewScene(Action<SceneData> setup = null)
        {
            Start();
            // Defaults come first, including unit level 10, so the setup callback can override any
            // of them.
            var data = new SceneData { ID = 1, TemplateID = 1, DefaultUnitLevel = 10, Properties = new XmdsSceneProperties() };
            setup?.Invoke(data);
            var events = new Events();
            return new Scene(Factory.CreateEditorScene(Templates, events, data, new GSCreateAreaData(), "gs1"), events);
        }

        private static string FindDataRoot([CallerFilePath] string here = "")
        {
            // CallerFilePath gives the compile-time path of this file, so going two folders up and
            // into data finds the repository's data folder whatever the working directory is.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "data"));
        }
    }

    /// <summary>
    /// What the zone hands its listener.
    /// </summary>
    public class Events : InstanceZoneListener
    {
        /// <summary>
        /// Events pile up for the whole life of the scene, and tests filter them by type with Of.
        /// </summary>
        public readonly List<ObjectEvent> All = new List<ObjectEvent>();

        public void onEventHandler(ObjectEvent e)
        {
            All.Add(e);
        }

        public IEnumerable<T> Of<T>() where T : ObjectEvent => All.OfType<T>();
    }

    public class Scene
    {
        public readonly EditorScene Zone;
        public readonly Events Events;

        public Scene(EditorScene zone, Events events)
        {
            Zone = zone;
            Events = events;
        }

        public InstancePlayer AddPlayer(string uuid = "player-1", int force = 1, float x = 10, float y = 10)
        {
            var info = Tests.Zone.Templates.getUnit(XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID);
            // The same force value is passed for both force arguments, and the level is 10.
            return Zone.AddPlayer(info, uuid, uuid, force, force, 10, x, y, 0);
        }

        public InstanceUnit AddMonster(int templateID = Tests.Zone.MonsterID, int force = 2, float x = 12, float y = 10)
        {
            return Zone.AddUnit(templateID, "Monster", force, 10, x, y, 0);
        }

        /// <summary>
        /// A summon of monster row 3001 beside its master, living a minute.
        /// </summary>
        public InstanceUnit AddSummon(InstanceUnit master, float x = 12)
        {
            var info = Tests.Zone.AddMonsterTemplate(3001, UnitInfo.UnitType.TYPE_SUMMON);
            info.LifeTimeMS = 60000;
            AddUnitEvent added = null;
            // Summons join force 1, the same as the default player, with the given master.
            return Zone.AddUnit(info, "Summon", 1, 10, x, 10, 0, ref added, master);
        }

        /// <summary>
        /// The cast throws if the unit's virtual is not an XmdsVirtual.
        /// </summary>
        public static XmdsVirtual V(InstanceUnit unit) => (XmdsVirtual)unit.Virtual;

        /// <summary>
        /// The attacker launches its default skill at the target and the zone runs one step, in
        /// which the hit lands.
        /// </summary>
        public void Hit(InstanceUnit attacker, InstanceUnit target)
        {
            attacker.launchSkill(attacker.DefaultSkillStatus(), new InstanceUnit.LaunchSkillParam(target.ID));
            // A single 100 ms step is enough for the launched default skill to land.
            Zone.Update(100);
        }
    }
}
