/*
 * Zone event sent when a boss is killed. It implements MessageZoneEventB2R. Only PlayerUUID and
 * instanceId are streamed, and eventName is left out.
 */
using CommonAI.Zone;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(268369924)]
public class KillBossEventB2R : ZoneEvent,MessageZoneEventB2R
{
    public string PlayerUUID = null;
    public string eventName { get ; set; }
    public string instanceId { get ; set ;}


    /// <summary>
    /// Reads the two strings in the same order WriteExternal writes them; changing one order
    /// without the other swaps the values.
    /// </summary>
    public override void ReadExternal(IInputStream input)
    {
        PlayerUUID = input.GetUTF();
        instanceId = input.GetUTF();
    }
    public override void WriteExternal(IOutputStream output)
    {
        output.PutUTF(PlayerUUID);
        output.PutUTF(instanceId);
    }
}
