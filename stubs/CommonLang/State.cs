// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System.Collections.Generic;

namespace CommonLang
{
    /// <summary>
    /// Holds a current state value.
    /// </summary>
    public class State<T>
    {
        private T mValue;

        public State(T value)
        {
            mValue = value;
        }

        public T Value
        {
            get { return mValue; }
        }

        /// <summary>
        /// Sets the state; returns true when it differs from the previous one.
        /// </summary>
        public bool ChangeState(T value)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(mValue, value);
            mValue = value;
            return changed;
        }
    }
}
