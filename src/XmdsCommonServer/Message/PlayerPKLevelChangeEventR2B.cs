/*
 * Message carrying the player's current PK level.
 */
using CommonAI.Data;

using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386887)]
public class PlayerPKLevelChangeEventR2B
{
    public PKLevel CurPKLv;
}
