/*
 * Player event syncing inventory size. Size is written after the base PlayerEvent fields.
 */
using CommonAI.Zone;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386885)]
public class SyncPlayerInventorySizeEventR2B : PlayerEvent
{
    public int Size = 0;
    /// <summary>
    /// Reads and writes must match; ReadExternal takes the base fields, then one S32 for Size.
    /// </summary>
    public override void WriteExternal(IOutputStream output)
    {
        base.WriteExternal(output);
        output.PutS32(Size);
    }
    public override void ReadExternal(IInputStream input)
    {
        base.ReadExternal(input);
        Size = input.GetS32();
    }
}
