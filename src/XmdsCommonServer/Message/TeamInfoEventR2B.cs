/*
 * Message carrying a list of UUID strings, which starts as null.
 */
using System.Collections.Generic;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386886)]
public class TeamInfoEventR2B
{
    public List<string> UUIDList = null;
}
