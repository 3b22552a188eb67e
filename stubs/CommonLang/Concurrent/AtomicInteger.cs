// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System.Threading;

namespace CommonLang.Concurrent
{
    /// <summary>
    /// Shared int counter: ++ and -- change this same instance atomically and give it back.
    /// </summary>
    public class AtomicInteger
    {
        private int mValue;

        public AtomicInteger(int value)
        {
            mValue = value;
        }

        public int Value
        {
            get { return Volatile.Read(ref mValue); }
        }

        public static AtomicInteger operator ++(AtomicInteger a)
        {
            Interlocked.Increment(ref a.mValue);
            return a;
        }

        public static AtomicInteger operator --(AtomicInteger a)
        {
            Interlocked.Decrement(ref a.mValue);
            return a;
        }
    }
}
