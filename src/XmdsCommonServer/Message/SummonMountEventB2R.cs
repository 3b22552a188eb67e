using CommonAI.Zone;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

/// <summary>
/// Tells the game server the player mounted or dismounted. Wire order is base fields, playerId,
/// IsSummonMount (one byte); eventName is not serialized.
/// </summary>
[MessageType(268369927)]
public class SummonMountEventB2R : PlayerEvent, MessagePlayerEventB2R
{
    public string playerId { get; set; }
    public string eventName { get; set; }
    public bool IsSummonMount = false;

    public override void WriteExternal(IOutputStream output)
    {
        base.WriteExternal(output);
        output.PutUTF(playerId);
        output.PutU8((byte)(IsSummonMount ? 1 : 0));
    }

    public override void ReadExternal(IInputStream input)
    {
        base.ReadExternal(input);
        playerId = input.GetUTF();
        IsSummonMount = input.GetU8() != 0;
    }
}
