/*
 * Contract for map events: a readable and writable event name.
 */
using CommonAI.Zone;

namespace XmdsCommonServer.Message;

public interface MessageMapEventB2R
{
    string eventName { get; set; }
}
