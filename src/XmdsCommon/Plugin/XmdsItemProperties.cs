namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of an item template (the object in ItemTemplate.Properties).
    /// </summary>
    public class XmdsItemProperties
    {
        public enum XmdsItemType
        {
            Pet,
        }

        /// <summary>
        /// Battle function run when the item is used.
        /// </summary>
        public int TriggerFunctionID;
        public XmdsItemType ItemType;
        public bool AllowAutoGuardPick;
    }
}
