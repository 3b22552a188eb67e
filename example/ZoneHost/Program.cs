/*
 * Fills one TemplateManager in memory with a single skill, a player template that owns that skill
 * and a monster template whose base attack is the same skill. The calls run in a fixed order:
 * templates are built first, then the server factory and its formula are set as TemplateManager's
 * static hooks, then InitPluginsData is given the filled templates, and only then is the scene
 * created. The player and monster units are placed in that scene. The loop then requests a launch
 * each tick, advances the scene by 100 ms and prints any change in the wolf's HP.
 */
using System;
using CommonAI;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin;
using XmdsCommonServer.Plugin.XmdsSkillTemplate.Skills;

// Does the zone engine's part: templates for the data folder, the plug-in's factory and start,
// one scene with a player and a monster, and the player's default skill until the monster dies.
string dataRoot = args.Length > 0 ? args[0] : "data";

var templates = new TemplateManager();
var skill = new SkillTemplate { ID = XmdsBattleSkill.DefaultSkillScriptID, CoolDownMS = 1000, AttackRange = 5, Properties = new XmdsSkillProperties() };
// The attack carries the skill's template ID, which XmdsAttackProperties.GetAttackID returns and
// which attack log descriptions print.
skill.Attack.Properties = new XmdsAttackProperties { SkillTemplateID = skill.ID };
templates.Skills.Add(skill.ID, skill);
var player = new UnitInfo { ID = XmdsConstConfig.DEFAULT_PLAYER_TEMPLATE_ID, Name = "Player", UType = UnitInfo.UnitType.TYPE_PLAYER, MoveSpeedSEC = 5, Properties = new XmdsUnitProperties() };
// Properties was set to an XmdsUnitProperties on the line above, so this cast holds.
var playerData = ((XmdsUnitProperties)player.Properties).ServerData;
playerData.Prop.BaseMaxHP = 5000;
playerData.Prop.BaseAttack = 800;
playerData.Skills = new XmdsUnitSkillInfo();
playerData.Skills.UnitSkills.Add(new GameSkill(skill.ID) { SkillLevel = 1, SkillType = XmdsSkillType.BaseSkill });
templates.Units.Add(player.ID, player);
var monster = new UnitInfo { ID = 1001, Name = "Monster", UType = UnitInfo.UnitType.TYPE_MONSTER, MoveSpeedSEC = 3, BaseSkillID = new LaunchSkill { SkillID = skill.ID }, Properties = new XmdsUnitProperties { LoadDataConfig = true } };
templates.Units.Add(monster.ID, monster);

var factory = new XmdsZoneServerFactory();
TemplateManager.Factory = factory;
TemplateManager.Formula = factory.Formula;
factory.Formula.InitPluginsData(new EditorTemplates(dataRoot, templates));

var sceneData = new SceneData { ID = 1, TemplateID = 1, DefaultUnitLevel = 10, Properties = new XmdsSceneProperties() };
var listener = new Listener();
var scene = factory.CreateEditorScene(templates, listener, sceneData, new GSCreateAreaData(), "gs1");
var hero = scene.AddPlayer(player, "player-1", "Hero", 1, 1, 10, 10, 10, 0);
var wolf = scene.AddUnit(monster.ID, "Wolf", 2, 10, 12, 10, 0);
Console.WriteLine($"{hero.Name} HP {hero.CurrentHP}/{hero.MaxHP}; {wolf.Name} HP {wolf.CurrentHP}/{wolf.MaxHP}");

wolf.OnDead += (unit, killer) => Console.WriteLine($"{unit.Name} died, killed by {killer?.Name}");
// 200 ticks of 100 ms cap the run at 20 seconds of scene time, and the loop ends earlier once the
// wolf is dead.
for (int tick = 0; tick < 200 && !wolf.IsDead(); tick++)
{
    hero.launchSkill(hero.DefaultSkillStatus(), new InstanceUnit.LaunchSkillParam(wolf.ID));
    // HP is read before Update, so the difference printed below is what this single step changed;
    // a heal would show as negative damage.
    int before = wolf.CurrentHP;
    scene.Update(100);
    if (wolf.CurrentHP != before)
    {
        Console.WriteLine($"hit: damage {before - wolf.CurrentHP}, {wolf.Name} HP {wolf.CurrentHP}/{wolf.MaxHP}");
    }
}

/// <summary>
/// Prints the type name of every event the scene passes to it, so each message the engine emits
/// shows up in the console.
/// </summary>
class Listener : InstanceZoneListener
{
    public void onEventHandler(ObjectEvent e)
    {
        Console.WriteLine($"event: {e.GetType().Name}");
    }
}
