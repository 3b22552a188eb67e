// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone.Attributes
{
    /// <summary>
    /// Marks a field that holds the id of a template of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TemplateIDAttribute : Attribute
    {
        public readonly Type TemplateType;

        public TemplateIDAttribute(Type templateType)
        {
            this.TemplateType = templateType;
        }
    }
}
