/*
 * Player rebirth event carrying a rebirth type byte, an optional item-consumption callback event,
 * and HP and MP values. Its streaming extends the base PlayerEvent fields.
 */
using CommonAI.Zone;
using CommonAI.Zone.Instance;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

[MessageType(267386881)]
public class PlayerRebirthEventR2B : PlayerEvent
{
    public byte type = 0;

    public ConsumeItemEventB2R Callback = null;

    public int HP = 0;
    public int MP = 0;

    public PlayerRebirthEventR2B()
    {

    }
    /// <summary>
    /// Sets only type and Callback, so HP and MP stay 0 until assigned.
    /// </summary>
    public PlayerRebirthEventR2B(byte rebirthType, ConsumeItemEventB2R callback)
    {
        type = rebirthType;
        Callback = callback;
    }

    /// <summary>
    /// Base fields come first, then type, Callback, HP and MP. ReadExternal must keep this exact
    /// order.
    /// </summary>
    public override void WriteExternal(IOutputStream output)
    {
        base.WriteExternal(output);
        output.PutU8(type);
        output.PutExt(Callback);
        output.PutVS32(HP);
        output.PutVS32(MP);
    }
    public override void ReadExternal(IInputStream input)
    {
        base.ReadExternal(input);
        type = input.GetU8();
        Callback = input.GetExt<ConsumeItemEventB2R>();
        HP = input.GetVS32();
        MP = input.GetVS32();
    }
}
