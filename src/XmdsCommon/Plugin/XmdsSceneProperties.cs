namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of a scene (the object in SceneData.Properties).
    /// </summary>
    public class XmdsSceneProperties
    {
        public XmdsServerSceneData ServerSceneData = new XmdsServerSceneData();
    }

    /// <summary>
    /// Server settings of a scene.
    /// </summary>
    public class XmdsServerSceneData
    {
        /// <summary>
        /// Monster.xlsx sheet of the scene's monsters: "Normal-World", "Dungeon-Normal", "Dungeon-Elite", "Dungeon-Hero", ...
        /// </summary>
        public string SceneHard = "Normal-World";
        /// <summary>
        /// Kills in this scene change PK values.
        /// </summary>
        public bool CalPKValue;
        public AreaType CurAreaType;
    }
}
