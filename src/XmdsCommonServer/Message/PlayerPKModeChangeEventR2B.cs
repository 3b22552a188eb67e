/*
 * Message carrying the player's current PK mode.
 */
using CommonAI.Data;

using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386888)]
public class PlayerPKModeChangeEventR2B
{
    public PKMode CurPKMode;
}
