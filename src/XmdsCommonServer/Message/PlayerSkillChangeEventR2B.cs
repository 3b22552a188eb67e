/*
 * Player event telling how a skill list should change. The byte-sized SkillOperate enum picks the
 * operation, and the default is Reset with a null list. Both are streamed after the base
 * PlayerEvent fields.
 */
using System.Collections.Generic;

using CommonAI.Zone;

using CommonLang.IO;
using CommonLang.IO.Attribute;

using XmdsCommon.Plugin;

namespace XmdsCommonServer.Message;

[MessageType(267386884)]
public class PlayerSkillChangeEventR2B : PlayerEvent
{
    public SkillOperate OperateID = SkillOperate.Reset;
    public List<GameSkill> SkillList = null;

    /// <summary>
    /// The operation goes out as one byte, then the list with each GameSkill written through
    /// PutExt.
    /// </summary>
    public override void WriteExternal(IOutputStream output)
    {
        base.WriteExternal(output);
        output.PutEnum8(OperateID);
        output.PutList(SkillList, output.PutExt);
    }
    public override void ReadExternal(IInputStream input)
    {
        base.ReadExternal(input);
        OperateID = input.GetEnum8<SkillOperate>();
        SkillList = input.GetList(input.GetExt<GameSkill>);
    }
    /// <summary>
    /// Values 0 to 3 fit the single byte used by PutEnum8 and GetEnum8.
    /// </summary>
    public enum SkillOperate : byte
    {
        Reset = 0,
        Replace = 1,
        Add = 2,
        Remove = 3
    }
}
