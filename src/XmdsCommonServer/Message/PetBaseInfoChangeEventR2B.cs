/*
 * Message holding a single PetBaseInfo, which starts as null.
 */
using CommonLang.IO.Attribute;

using XmdsCommon.Plugin;

namespace XmdsCommonServer.Message;

[MessageType(267386897)]
public class PetBaseInfoChangeEventR2B
{
    public PetBaseInfo BaseInfo;
}
