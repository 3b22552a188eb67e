// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.Instance;
using CommonLang;

namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// Round touch tests between an object's body and a circle.
    /// </summary>
    public static class Collider
    {
        /// <summary>
        /// True when the circle (x, y, r) touches the object's hit body.
        /// </summary>
        public static bool Object_HitBody_TouchRound(InstanceZoneObject o, float x, float y, float r)
        {
            InstanceUnit unit = o as InstanceUnit;
            return CMath.intersectRound(x, y, r, o.X, o.Y, unit != null ? unit.BodyHitSize : 0);
        }

        /// <summary>
        /// True when the circle (x, y, r) touches the object's block body.
        /// </summary>
        public static bool Object_BlockBody_TouchRound(InstanceZoneObject o, float x, float y, float r)
        {
            InstanceUnit unit = o as InstanceUnit;
            return CMath.intersectRound(x, y, r, o.X, o.Y, unit != null ? unit.BodyBlockSize : 0);
        }
    }
}
