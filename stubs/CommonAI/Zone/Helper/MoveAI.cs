// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Zone.Instance;
using CommonLang;

namespace CommonAI.Zone.Helper
{
    /// <summary>
    /// Moves a unit toward a target. The stand-in has no path finding: the way is the straight
    /// line, so IsNoWay stays false.
    /// </summary>
    public class MoveAI
    {
        private readonly InstanceUnit mUnit;
        private bool mPaused;

        public IPositionObject Target { get; private set; }
        public bool IsNoWay { get; private set; }

        public MoveAI(InstanceUnit unit, bool adjust, int maxSteps)
        {
            this.mUnit = unit;
        }

        public void FindPath(IPositionObject target)
        {
            this.Target = target;
            this.IsNoWay = false;
            this.mPaused = false;
        }

        /// <summary>
        /// Steps the unit toward the target by its move speed over one zone update.
        /// </summary>
        public void Update()
        {
            if (Target == null || mPaused)
            {
                return;
            }
            float dist = CMath.getDistance(mUnit.X, mUnit.Y, Target.X, Target.Y);
            float step = mUnit.Info.MoveSpeedSEC * mUnit.Parent.UpdateIntervalMS / 1000f;
            if (dist <= step)
            {
                mUnit.setPos(Target.X, Target.Y, false);
            }
            else
            {
                mUnit.setPos(mUnit.X + (Target.X - mUnit.X) * step / dist, mUnit.Y + (Target.Y - mUnit.Y) * step / dist, false);
            }
        }

        public void Pause()
        {
            this.mPaused = true;
        }
    }
}
