/*
 * Pet skill change that reuses the player's SkillOperate enum. Its skill list starts as null.
 */
using System.Collections.Generic;

using CommonLang.IO.Attribute;

using XmdsCommon.Plugin;

namespace XmdsCommonServer.Message;

[MessageType(267386899)]
public class PetSkillChangeEventR2B
{
    public PlayerSkillChangeEventR2B.SkillOperate OperateID;
    public List<GameSkill> SkillList = null;
}
