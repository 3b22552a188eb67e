// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone
{
    /// <summary>
    /// Spell (missile, area) template.
    /// </summary>
    public class SpellTemplate : ITemplateData
    {
        public int ID;
        public object Properties;

        public int TemplateID
        {
            get { return ID; }
        }

        /// <summary>
        /// A copy that shares nothing changeable: Properties is cloned too when it can be.
        /// </summary>
        public object Clone()
        {
            SpellTemplate ret = (SpellTemplate)MemberwiseClone();
            ICloneable props = Properties as ICloneable;
            if (props != null)
            {
                ret.Properties = props.Clone();
            }
            return ret;
        }
    }
}
