/*
 * One team member: a followLeader integer and a uuid, which ContainMem matches.
 */
using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

public class TeamMemberEventR2B
{
    public int followLeader = 0;
    public string uuid = null;
}
