/*
 * Contract for player events: a player ID and an event name.
 */
using CommonAI.Zone;

namespace XmdsCommonServer.Message;

public interface MessagePlayerEventB2R
{
    string playerId { get; set; }
    string eventName { get; set; }
}
