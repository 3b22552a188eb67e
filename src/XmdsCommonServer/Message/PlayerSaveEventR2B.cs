/*
 * Player event naming the saving unit and the decedent unit, plus a save time. Both units start as
 * null.
 */
using CommonAI.Zone;
using CommonAI.Zone.Instance;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386882)]
public class PlayerSaveEventR2B : PlayerEvent
{
    public InstanceUnit Saver = null;
    public InstanceUnit Decedent = null;
    public int SaveTime = 0;
}
