// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone.ZoneEditor
{
    /// <summary>
    /// The editor's data: its root folder and the templates read from it.
    /// </summary>
    public class EditorTemplates
    {
        public readonly string DataRoot;
        public readonly TemplateManager Templates;

        public EditorTemplates(string dataRoot, TemplateManager templates)
        {
            this.DataRoot = dataRoot;
            this.Templates = templates;
        }
    }

    /// <summary>
    /// The editor's data while it is being saved.
    /// </summary>
    public class EditorTemplatesData
    {
    }
}
