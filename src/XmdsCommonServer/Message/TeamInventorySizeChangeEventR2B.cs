/*
 * Message carrying a new team inventory size as one integer.
 */
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386900)]
public class TeamInventorySizeChangeEventR2B
{
    public int size;
}
