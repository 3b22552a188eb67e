namespace XmdsCommon.ZoneClient.XmdsClientVirtual
{
    /// <summary>
    /// The virtual of a pet on the client's side of the zone; the server creates none.
    /// </summary>
    public class XmdsClientVirtual_Pet
    {
    }
}
