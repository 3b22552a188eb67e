/*
 * Contract for zone events: an event name and an instance ID.
 */
using CommonAI.Zone;

namespace XmdsCommonServer.Message;
public interface MessageZoneEventB2R
{
    string eventName { get; set; }
    string instanceId { get; set; }
}
