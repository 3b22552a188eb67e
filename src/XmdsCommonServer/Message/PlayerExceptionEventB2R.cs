/*
 * Player event carrying player, instance, event name and a reason string. playerId and eventName
 * satisfy MessagePlayerEventB2R.
 */
using CommonAI.Zone;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(268369925)]
public class PlayerExceptionEventB2R : PlayerEvent, MessagePlayerEventB2R
{
    public string playerId { get; set; }
    public string instanceId { get; set; }
    public string eventName { get; set; }
    public string reason { get; set; }
}
