namespace XmdsCommon.Plugin
{
    /// <summary>
    /// Game data of an item template (the object in ItemTemplate.Properties).
    /// </summary>
    public class XmdsItemProperties
    {
        public enum XmdsItemType
        {
            /// <summary>
            /// Any item that is not a pet: picked by the pick rules.
            /// </summary>
            Normal,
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
