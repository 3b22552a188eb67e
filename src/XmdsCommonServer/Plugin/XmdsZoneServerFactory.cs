/*
 * Supplies the server-side zone pieces: the damage formula, scenes, quest adapters, unit and item
 * instances, and each unit's virtual behaviour. CreateUnit chooses an instance class from the unit
 * type, and CreateUnitVirtual then matches each instance class to its virtual. CreateHateSystem
 * reads the hate system from that virtual, so the virtual has to exist first. It also builds
 * client-side zone layers for bots, which by default share one read-only terrain, path finder and
 * area generator per scene ID through a static map guarded by a lock.
 */
using CommonLang;
using CommonAI.Zone.Instance;
using CommonAI.Zone;
using CommonAI.Zone.ZoneEditor;
using XmdsCommon.Plugin;
using XmdsCommonServer.Plugin.Scene;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonAI.Data;
using CommonAI.ZoneClient;
using CommonAI.RTS.Manhattan;
using XmdsCommonServer.Plugin.Quest;
using XmdsCommon.ZoneClient;
using CommonLang.IO;
using XmdsCommonServer.Plugin.Units;

namespace XmdsCommonServer.Plugin
{
    public class XmdsZoneServerFactory : XmdsZoneFactory
    {
        /// <summary>
        /// One formula object is created per factory and returned on every Formula read.
        /// </summary>
        private XmdsFormula mFormula = new XmdsFormula();
        public override IFormula Formula
        {
            get { return mFormula; }
        }
        public XmdsZoneServerFactory()
            : base()
        {
        }
        public override EditorScene CreateEditorScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData createData, string bindGameSrvId)
        {
            return XmdsSceneFactory.CreateScene(templates, listener, data, createData, bindGameSrvId);
        }
        public override IQuestAdapter CreateQuestAdapter(InstanceZone zone)
        {
            return new XmdsQuestAdapter(zone as XmdsServerScene);
        }
        public override IVirtualUnit CreateUnitVirtual(InstanceUnit owner)
        {
            XmdsVirtual virtualUnit = null;
            // The checks run in order and the first matching type wins. Any unit not listed gets a
            // plain XmdsVirtual.
            if (owner is XmdsInstanceMonster)
            {
                virtualUnit = new XmdsVirtual_Monster(owner as XmdsInstanceMonster);
            }
            else if (owner is XmdsInstancePlayer)
            {
                virtualUnit = new XmdsVirtual_Player(owner as XmdsInstancePlayer);
            }
            else if (owner is XmdsInstanceNPC)
            {
                virtualUnit = new XmdsVirtual_NPC(owner as XmdsInstanceNPC);
            }
            else if (owner is XmdsInstanceSummonUnit)
            {
                virtualUnit = new XmdsVirtual_SummonUnit(owner as XmdsInstanceSummonUnit);
            }
            else if (owner is XmdsInstancePet)
            {
                virtualUnit = new XmdsVirtual_Pet(owner as XmdsInstancePet);
            }
            else
            {
                virtualUnit = new XmdsVirtual(owner);
            }
            return virtualUnit;
        }
        public override InstanceUnit CreateUnit(InstanceZone zone, UnitInfo info, string name, int force, int alliesForce, int level)
        {
            XmdsUnitProperties props = info.Properties as XmdsUnitProperties;
            switch (info.UType)
            {
                // NPC and PET types both produce XmdsInstanceNPC. The XmdsInstancePet class is
                // produced only for TYPE_Dynamic.
                case UnitInfo.UnitType.TYPE_NPC:
                case UnitInfo.UnitType.TYPE_PET:
                    return new XmdsInstanceNPC(zone, info, name, force, level);
                case UnitInfo.UnitType.TYPE_SUMMON:
                    return new XmdsInstanceSummonUnit(zone, info, name, force, level);
                case UnitInfo.UnitType.TYPE_MONSTER:
                    return new XmdsInstanceMonster(zone, info, name, force, level);
                case UnitInfo.UnitType.TYPE_PLAYER:
                    return new XmdsInstancePlayer(zone, info, name, force, alliesForce, level);
                case UnitInfo.UnitType.TYPE_Dynamic:
                    return new XmdsInstancePet(zone, info, name, force, level);
                default:
                    return base.CreateUnit(zone, info, name, force, alliesForce, level);
            }
        }
        public override InstanceItem CreateItem(InstanceZone zone, ItemTemplate item, string name, int force, InstanceUnit creater, string disPlayName, int from)
        {
            // The from argument is not passed to the constructor; it is stored afterwards in
            // mFrom.
            return new XmdsDropableInstanceItem(zone, item, name, force, creater, disPlayName) { mFrom = from };
        }
        public override HateSystem CreateHateSystem(InstanceUnit owner)
        {
            // This throws if the owner's virtual is missing or is not an XmdsVirtual.
            return (owner.Virtual as XmdsVirtual).GetHateSystem();
        }
        public static XmdsVirtual ToVirtual(InstanceUnit unit)
        {
            return unit.Virtual as XmdsVirtual;
        }

        /// <summary>
        /// Cached maps are keyed by scene data ID. Entries are removed only when ClientSaveMemory
        /// is set to false.
        /// </summary>
        private static HashMap<int, BotMapInfo> s_maps = new HashMap<int, BotMapInfo>();
        private static bool s_save_memory = true;

        /// <summary>
        /// bot 应用时多线程处理，默认会防止线程安全问题，如果节省内存则如下设置选项为 true, 则外层注意线程安全
        /// </summary>
        public static bool ClientSaveMemory
        {
            get { return s_save_memory; }
            // Setting the flag to false empties the cache under the lock. Layers that already hold
            // shared terrain keep their references, and setting it to true leaves the cache as it
            // is.
            set {
                s_save_memory = value;
                lock (s_maps)
                {
                    if (!value)
                        s_maps.Clear();
                }
            }
        }
        public override ZoneLayer CreateClientZoneLayer(EditorTemplates templates, ILayerClient listener)
        {
            return new BotZoneLayer(templates, listener);
        }
        private class BotZoneLayer : HZZoneLayer
        {
            public BotZoneLayer(EditorTemplates dataroot, ILayerClient client)
                : base(dataroot, client)
            {
            }

            protected override void InitTerrain(ClientEnterScene msg, out ZoneManhattanMap terrain_data, 
                out AstarManhattan path_finder, out ManhattanMapAreaGenerator area_gen)
            {
                if (ClientSaveMemory)
                {
                    BotMapInfo info = null;
                    // The lookup and insert happen under one lock, so bots entering the same scene
                    // at the same time build only one BotMapInfo. The shared map is built from a
                    // clone of TerrainSrc.
                    lock (s_maps)
                    {
                        info = s_maps.Get(Data.ID);
                        if (info == null)
                        {
                            info = new BotMapInfo(TerrainSrc.Clone() as ZoneInfo, Templates);
                            s_maps.Add(Data.ID, info);
                        }
                    }
                    terrain_data = info.terrain_data;
                    path_finder = info.path_finder;
                    area_gen = info.area_gen;
                    // These flags mark the layer as using shared terrain and ignoring terrain
                    // touch, since it does not own the map it uses.
                    IsShareTerrain = true;
                    IsIgnoreTerrainTouch = true;
                }
                else
                    base.InitTerrain(msg, out terrain_data, out path_finder, out area_gen);
            }

            protected override void DisposeTerrain()
            {
                // In shared mode the terrain is left alone because other bot layers still use it,
                // and the static cache keeps it alive.
                if (ClientSaveMemory)
                {
                    // 共享的静态地图不在这里释放。
                }
                else
                    base.DisposeTerrain();
            }
        }

        private class BotMapInfo
        {
            public readonly BotLayerManhattanMap terrain_data;
            public readonly AstarManhattan path_finder;
            public readonly ManhattanMapAreaGenerator area_gen;

            public BotMapInfo(ZoneInfo data, TemplateManager templates)
            {
                terrain_data = new BotLayerManhattanMap(templates, data);
                // The path finder and area generator are built once over the shared terrain, and
                // every bot in the scene reuses them.
                path_finder = new AstarManhattan(data.TemplateID, terrain_data, true, 0);
                area_gen = new ManhattanMapAreaGenerator(terrain_data.Data);
            }
        }

        private class BotLayerManhattanMap : ZoneManhattanMap
        {
            // bot 不改变地图
            public BotLayerManhattanMap(TemplateManager templates, ZoneInfo info) : base(info, templates.TerrainDefinition) { }
            /// <summary>
            /// Writes are refused and return false, so no bot can change the terrain that all the
            /// others share.
            /// </summary>
            public override bool SetValue(int bx, int by, int value) { return false; }
        }
    }
}
