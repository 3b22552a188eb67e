// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Data;
using CommonAI.RTS.Manhattan;
using CommonAI.Zone.EventTrigger;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonLang;

namespace CommonAI.Zone.ZoneEditor
{
    /// <summary>
    /// A zone made from a scene editor's SceneData: its terrain, its regions (as flags) and its
    /// editor events.
    /// </summary>
    public class EditorScene : InstanceZone
    {
        private readonly HashMap<int, ZoneRegion> mStartRegions = new HashMap<int, ZoneRegion>();

        public readonly SceneData Data;
        public readonly EventTriggerGroup Events;

        public ZoneManhattanMap Terrain { get; private set; }
        public ManhattanMapAreaGenerator AreaGenerator { get; private set; }

        public EditorScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData createData, int spaceDiv, int randomSeed)
            : base(templates, listener, randomSeed)
        {
            this.Data = data;
            this.mSceneID = data.ID;
            this.Events = new EventTriggerGroup(this);
            ZoneManhattanMap terrain;
            AstarManhattan pathFinder;
            ManhattanMapAreaGenerator areaGen;
            InitTerrain(data, spaceDiv, out terrain, out pathFinder, out areaGen);
            Terrain = terrain;
            PathFinder = pathFinder;
            AreaGenerator = areaGen;
            foreach (RegionData rdata in data.Regions)
            {
                InitEditRegion(rdata);
            }
        }

        /// <summary>
        /// The region where units of this force start, or null.
        /// </summary>
        public ZoneRegion GetEditStartRegion(int force)
        {
            return mStartRegions.Get(force);
        }

        /// <summary>
        /// Drops the editor events (each tells its OnDisposed).
        /// </summary>
        public void Dispose()
        {
            ClearEvents();
        }

        protected virtual void InitTerrain(SceneData data, int spaceDiv, out ZoneManhattanMap terrain_data, out AstarManhattan path_finder, out ManhattanMapAreaGenerator area_gen)
        {
            terrain_data = new ZoneManhattanMap(data.ZoneData, Templates.TerrainDefinition);
            path_finder = new AstarManhattan(data.ZoneData.TemplateID, terrain_data, true, spaceDiv);
            area_gen = new ManhattanMapAreaGenerator(terrain_data.Data);
        }

        /// <summary>
        /// Adds the region as a flag of its name; a start ability makes it its force's start region.
        /// </summary>
        protected virtual void InitEditRegion(RegionData rdata)
        {
            ZoneRegion region = new ZoneRegion(this, rdata.Name, rdata.X, rdata.Y, rdata.Radius);
            AddFlag(rdata.Name, region);
            foreach (AbilityData ad in rdata.Abilities)
            {
                if (ad is StartAbilityData)
                {
                    mStartRegions.Put((ad as StartAbilityData).START_Force, region);
                }
            }
        }

        /// <summary>
        /// The editor events' timers run with the scene.
        /// </summary>
        protected override void onUpdate(int intervalMS)
        {
            Events.Update(intervalMS);
        }

        protected virtual void ClearEvents()
        {
            Events.Dispose();
        }
    }
}
