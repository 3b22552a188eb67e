// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;
using CommonAI.Data;

namespace CommonAI.Zone.ZoneEditor
{
    /// <summary>
    /// A scene as the scene editor saves it: ids, type, terrain, regions and the game's properties.
    /// </summary>
    public class SceneData
    {
        public int ID;
        public int TemplateID;
        public SceneType sceneType;
        public int DefaultUnitLevel;
        public int MonsterAddPropPercentWithFloor;
        public bool isTeam;
        public bool canRiding;
        /// <summary>
        /// The game's scene properties (XmdsSceneProperties).
        /// </summary>
        public object Properties;
        public ZoneInfo ZoneData = new ZoneInfo();
        public List<RegionData> Regions = new List<RegionData>();

        public int GetID()
        {
            return ID;
        }
    }
}
