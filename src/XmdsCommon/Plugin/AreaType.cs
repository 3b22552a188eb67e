namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Kind of area the scene is in (the game server sets it; no kind is named here).
    /// </summary>
    public enum AreaType
    {
    }
}
