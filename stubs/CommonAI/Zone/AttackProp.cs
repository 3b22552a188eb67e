// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// Plug-in data of an attack; XmdsAttackProperties implements it.
    /// </summary>
    public interface IAttackProperties
    {
        int GetAttackID();
    }

    /// <summary>
    /// One attack of a skill, spell or buff.
    /// </summary>
    public class AttackProp
    {
        /// <summary>
        /// How a body moves when hit.
        /// </summary>
        public enum HitMoveType
        {
        }

        /// <summary>
        /// Knock-back of a killing blow.
        /// </summary>
        public class HitMove
        {
            public bool enable;
            public HitMoveType moveType;
        }

        public int Attack;
        public IAttackProperties Properties;
        public HitMove killHitMove;
    }
}
