// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang
{
    /// <summary>
    /// Counts passed time up to ExpireTimeMS; Update returns true once it has expired.
    /// </summary>
    public class TimeExpire<T>
    {
        private int mExpireTimeMS;
        private int mPassTimeMS;

        public TimeExpire(int expireTimeMS)
        {
            mExpireTimeMS = expireTimeMS;
        }

        public int ExpireTimeMS
        {
            get { return mExpireTimeMS; }
        }

        public bool Update(int intervalMS)
        {
            mPassTimeMS += intervalMS;
            return mPassTimeMS >= mExpireTimeMS;
        }

        public void Reset()
        {
            mPassTimeMS = 0;
        }

        public void Reset(int expireTimeMS)
        {
            mExpireTimeMS = expireTimeMS;
            mPassTimeMS = 0;
        }
    }
}
