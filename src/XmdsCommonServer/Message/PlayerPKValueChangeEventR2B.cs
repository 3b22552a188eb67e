/*
 * Message carrying an integer change to the player's PK value.
 */
using CommonAI.Data;

using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386889)]
public class PlayerPKValueChangeEventR2B
{
    public int ChangeValue;
}
