namespace XmdsCommonServer.Plugin
{
    /// <summary>
    /// A special battle event run by id (a buff trigger, an item, an editor event). Each concrete
    /// type is one base event; XmdsBattleSkill also registers copies of it under other trigger
    /// ids.
    /// </summary>
    public abstract class BattleFunctionEvent
    {
        private int mEventID = 0;
        private int mBindBuffID = 0;

        /// <summary>
        /// The id the base event registers under.
        /// </summary>
        protected abstract int BaseEventID { get; }

        /// <summary>
        /// The buff the base event works with; 0 for none.
        /// </summary>
        protected virtual int BaseBindBuffID
        {
            get { return 0; }
        }

        /// <summary>
        /// Sets the ids; 0 takes the base event's own. False when the event has no id.
        /// </summary>
        public virtual bool Init(int eventId, int bindBuffId)
        {
            mEventID = (eventId != 0) ? eventId : BaseEventID;
            mBindBuffID = (bindBuffId != 0) ? bindBuffId : BaseBindBuffID;
            return mEventID != 0;
        }

        public int GetEventID()
        {
            return mEventID;
        }

        public int GetBindBuffID()
        {
            return mBindBuffID;
        }

        /// <summary>
        /// Runs the event from src on dst.
        /// </summary>
        public abstract void OnTrigger(XmdsVirtual src, XmdsVirtual dst);
    }
}
