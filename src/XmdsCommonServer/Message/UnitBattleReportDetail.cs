/*
 * Per-unit battle summary that streams itself through IExternalizable. It holds the unit ID,
 * player UUID, template, force, and 64-bit damage and healing totals.
 */
using CommonLang.IO;
using CommonLang.IO.Attribute;

using XmdsCommonServer.Plugin.XmdsSkillTemplate;

namespace XmdsCommonServer.Message;

[MessageType(268369923)] 
public class UnitBattleReportDetail : IExternalizable
{
    public uint ID = 0;
    public string PlayerUUID = null;
    public int TemplateID = 0;
    public int Force = 0;
    public long TotalDamage = 0L;
    public long TotalHealing = 0L;
    /// <summary>
    /// Fields are read in exactly the order WriteExternal writes them: U32, UTF, two S32 values,
    /// then two S64 values. Reordering one side misaligns every field after it.
    /// </summary>
    public void ReadExternal(IInputStream input)
    {
        ID = input.GetU32();
        PlayerUUID = input.GetUTF();
        TemplateID = input.GetS32();
        Force = input.GetS32();
        TotalDamage = input.GetS64();
        TotalHealing = input.GetS64();
    }
    public void WriteExternal(IOutputStream output)
    {
        output.PutU32(ID);
        output.PutUTF(PlayerUUID);
        output.PutS32(TemplateID);
        output.PutS32(Force);
        output.PutS64(TotalDamage);
        output.PutS64(TotalHealing);
    }
}
