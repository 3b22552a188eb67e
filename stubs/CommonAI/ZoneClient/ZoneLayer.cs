// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using CommonAI.RTS.Manhattan;
using CommonAI.Zone;
using CommonAI.Zone.Helper;
using CommonAI.Zone.ZoneEditor;

namespace CommonAI.ZoneClient
{
    /// <summary>
    /// A client's copy of the scene it is in: the scene data and its terrain.
    /// </summary>
    public class ZoneLayer : IDisposable
    {
        public readonly EditorTemplates DataRoot;
        public readonly ILayerClient Client;

        public SceneData Data { get; private set; }
        public ZoneInfo TerrainSrc { get; private set; }
        public ZoneManhattanMap Terrain { get; private set; }
        public AstarManhattan PathFinder { get; private set; }
        public ManhattanMapAreaGenerator AreaGenerator { get; private set; }
        public bool IsShareTerrain { get; protected set; }
        public bool IsIgnoreTerrainTouch { get; protected set; }

        public ZoneLayer(EditorTemplates dataRoot, ILayerClient client)
        {
            this.DataRoot = dataRoot;
            this.Client = client;
        }

        public TemplateManager Templates
        {
            get { return DataRoot.Templates; }
        }

        /// <summary>
        /// Takes the scene of the message and builds its terrain.
        /// </summary>
        public void EnterScene(ClientEnterScene msg)
        {
            Data = msg.Data;
            TerrainSrc = msg.Data.ZoneData;
            ZoneManhattanMap terrain;
            AstarManhattan pathFinder;
            ManhattanMapAreaGenerator areaGen;
            InitTerrain(msg, out terrain, out pathFinder, out areaGen);
            Terrain = terrain;
            PathFinder = pathFinder;
            AreaGenerator = areaGen;
        }

        protected virtual void InitTerrain(ClientEnterScene msg, out ZoneManhattanMap terrain_data, out AstarManhattan path_finder, out ManhattanMapAreaGenerator area_gen)
        {
            terrain_data = new ZoneManhattanMap(TerrainSrc, Templates.TerrainDefinition);
            path_finder = new AstarManhattan(TerrainSrc.TemplateID, terrain_data, true, 0);
            area_gen = new ManhattanMapAreaGenerator(terrain_data.Data);
        }

        protected virtual void DisposeTerrain()
        {
            Terrain = null;
            PathFinder = null;
            AreaGenerator = null;
        }

        public void Dispose()
        {
            DisposeTerrain();
        }
    }
}
