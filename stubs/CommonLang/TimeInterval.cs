// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang
{
    /// <summary>
    /// Update returns true each time IntervalTimeMS has passed; with FirstTimeEnable the first Update returns true at once.
    /// </summary>
    public class TimeInterval<T>
    {
        private int mIntervalTimeMS;
        private int mPassTimeMS;
        private bool mFirstDone;

        public bool FirstTimeEnable = true;

        public TimeInterval(int intervalTimeMS)
        {
            mIntervalTimeMS = intervalTimeMS;
        }

        public int IntervalTimeMS
        {
            get { return mIntervalTimeMS; }
        }

        public bool Update(int intervalMS)
        {
            if (FirstTimeEnable && !mFirstDone)
            {
                mFirstDone = true;
                return true;
            }
            mFirstDone = true;
            mPassTimeMS += intervalMS;
            if (mPassTimeMS >= mIntervalTimeMS)
            {
                mPassTimeMS -= mIntervalTimeMS;
                return true;
            }
            return false;
        }

        public void Reset()
        {
            mPassTimeMS = 0;
            mFirstDone = false;
        }
    }
}
