/*
 * Message carrying one pet follow mode taken from XmdsPetConifg.
 */
using CommonLang.IO.Attribute;
using XmdsCommon.Plugin;

namespace XmdsCommonServer.Message;

[MessageType(267386902)]
public class PetFollowModeChangeEventR2B
{
    public XmdsPetConifg.XmdsPetFollowMode mode;
}
