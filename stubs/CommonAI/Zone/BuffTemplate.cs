// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone
{
    /// <summary>
    /// Buff template.
    /// </summary>
    public class BuffTemplate : ITemplateData
    {
        public int ID;
        /// <summary>
        /// How long the buff lasts, in ms.
        /// </summary>
        public int LifeTimeMS;
        public bool IsHarmful;
        public bool IsSilent;
        public bool IsCanMove = true;
        public bool MakeStun;
        public bool forceAdd;
        public object Properties;

        /// <summary>
        /// A copy that shares nothing changeable: Properties is cloned too when it can be.
        /// </summary>
        public object Clone()
        {
            BuffTemplate ret = (BuffTemplate)MemberwiseClone();
            ICloneable props = Properties as ICloneable;
            if (props != null)
            {
                ret.Properties = props.Clone();
            }
            return ret;
        }
    }
}
