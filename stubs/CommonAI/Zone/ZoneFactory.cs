// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Data;
using CommonAI.Zone.Formula;
using CommonAI.Zone.Helper;
using CommonAI.Zone.Instance;
using CommonAI.Zone.ZoneEditor;
using CommonAI.ZoneClient;

namespace CommonAI.Zone
{
    /// <summary>
    /// What the plug-in makes for the engine: its formula, scenes, units and their virtuals.
    /// The engine uses the instance in TemplateManager.Factory.
    /// </summary>
    public abstract class ZoneFactory
    {
        public abstract IFormula Formula { get; }

        public abstract EditorScene CreateEditorScene(TemplateManager templates, InstanceZoneListener listener, SceneData data, GSCreateAreaData createData, string bindGameSrvId);

        public abstract IQuestAdapter CreateQuestAdapter(InstanceZone zone);

        public abstract IVirtualUnit CreateUnitVirtual(InstanceUnit owner);

        public abstract InstanceUnit CreateUnit(InstanceZone zone, UnitInfo info, string name, int force, int alliesForce, int level);

        public abstract InstanceItem CreateItem(InstanceZone zone, ItemTemplate item, string name, int force, InstanceUnit creater, string disPlayName, int from);

        public abstract HateSystem CreateHateSystem(InstanceUnit owner);

        public abstract ZoneLayer CreateClientZoneLayer(EditorTemplates templates, ILayerClient listener);
    }
}
