/*
 * Player event telling whether a mount is summoned, with a time value.
 */
using CommonAI.Zone;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386883)]
public class PlayerSummonMountEventR2B : PlayerEvent
{
    public int TimeMS = 0;
    public bool IsSummonMount = false;
}
