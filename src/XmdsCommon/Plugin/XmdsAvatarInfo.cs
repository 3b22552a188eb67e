namespace XmdsCommon.Plugin
{
    /// <summary>
    /// One avatar part of a unit; a back part with a file means the unit is mounted.
    /// </summary>
    public class XmdsAvatarInfo
    {
        public enum XmdsAvatar
        {
            C_AVATAR_BACK,
        }

        public XmdsAvatar PartTag;
        public string FileName;
    }
}
