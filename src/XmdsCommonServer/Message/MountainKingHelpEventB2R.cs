/*
 * Map event listing the map, the monster's template and object IDs, and players. The players list
 * starts empty rather than null.
 */
using CommonLang.IO;
using CommonLang.IO.Attribute;
using System.Collections.Generic;

using CommonAI.Zone;

namespace XmdsCommonServer.Message;

[MessageType(268369926)]
public class MountainKingHelpEventB2R : ZoneEvent, MessageMapEventB2R
{
    public int mapId;
    public int monsterId;
    public uint monsterObjectId;
    public List<string> players = new List<string>();

    public string eventName { get; set; }
}
