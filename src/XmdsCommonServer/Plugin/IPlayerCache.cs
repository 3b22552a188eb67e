namespace XmdsCommonServer.Plugin
{
    /// <summary>
    /// A player's data kept for the battle: the talent points.
    /// </summary>
    public interface IPlayerCache
    {
        void AddTalentValue(int value);

        /// <summary>
        /// Takes value talent points; false when there are not enough.
        /// </summary>
        bool UseTalentValue(int value);

        int GetTalentValue();

        int GetTalentLv();

        /// <summary>
        /// Recomputes the talent properties from the points; notify sends them to the client.
        /// </summary>
        bool Refresh(bool notify);
    }
}
