/*
 * Gives the zone engine the game's defaults. One formula object is kept for the factory's
 * lifetime, players and every other unit type get different instance classes, and the quest and
 * virtual hooks return null so units run without those parts.
 */
using System;
using CommonAI.Data;
using CommonAI.Zone;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.ZoneClient;
using XmdsCommon.ZoneClient;

namespace XmdsCommon.Plugin
{
    /// <summary>
    /// The game's zone factory with the shared defaults: the client formula, plain engine scenes,
    /// units, items and hate, and the game's client layer. The server factory replaces them.
    /// </summary>
    public class XmdsZoneFactory : ZoneFactory
    {
        /// <summary>
        /// Created once together with the factory and returned on every read of Formula.
        /// </summary>
        private XmdsClientFormula mFormula = new XmdsClientFormula();

        public XmdsZoneFactory()
        {
        }

        public override IFormula Formula
        {
            get { return mFormula; }
        }

        public override EditorScene CreateEditorScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData createData, string bindGameSrvId)
        {
            // The space dive size is looked up by the scene's type, and the last argument is the
            // current millisecond of the clock (0 to 999).
            return new EditorScene(templates, listener, data, createData, CommonAI.ZoneServer.CYVATROModule.CYVATROModule.GetSpaceDiveSize(data.sceneType), DateTime.Now.Millisecond);
        }

        /// <summary>
        /// No quests without a game server.
        /// </summary>
        public override IQuestAdapter CreateQuestAdapter(InstanceZone zone)
        {
            return null;
        }

        /// <summary>
        /// Units run without a game virtual.
        /// </summary>
        public override IVirtualUnit CreateUnitVirtual(InstanceUnit owner)
        {
            return null;
        }

        public override InstanceUnit CreateUnit(InstanceZone zone, UnitInfo info, string name, int force, int alliesForce, int level)
        {
            // Only player-type infos become InstancePlayer, while every other unit type becomes an
            // InstanceGuard. Note that the argument order differs between the two constructors,
            // and InstanceGuard takes no alliesForce.
            if (info.UType == UnitInfo.UnitType.TYPE_PLAYER)
            {
                return new InstancePlayer(zone, info, name, force, level, alliesForce);
            }
            return new InstanceGuard(zone, info, name, force, level);
        }

        public override InstanceItem CreateItem(InstanceZone zone, ItemTemplate item, string name, int force, InstanceUnit creater, string disPlayName, int from)
        {
            // The from argument is not passed on to the item.
            return new InstanceItem(zone, item, name, force, creater, disPlayName);
        }

        public override HateSystem CreateHateSystem(InstanceUnit owner)
        {
            return new HateSystem(owner);
        }

        public override ZoneLayer CreateClientZoneLayer(EditorTemplates templates, ILayerClient listener)
        {
            return new HZZoneLayer(templates, listener);
        }
    }
}
