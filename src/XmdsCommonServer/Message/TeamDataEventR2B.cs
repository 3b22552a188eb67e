/*
 * Team snapshot: a leader ID and a member list, with a membership test by uuid.
 */
using System.Collections.Generic;

using CommonLang.IO;
using CommonLang.IO.Attribute;

namespace XmdsCommonServer.Message;

public class TeamDataEventR2B
{
    public string LeaderId;
    public List<TeamMemberEventR2B> TeamMembers;


    /// <summary>
    /// Returns false for a null list, skips members whose uuid is null, and stops at the first
    /// match. For members "a" and "b" and id "b", it returns true at index 1.
    /// </summary>
    public bool ContainMem(string id)
    {
        if (TeamMembers == null)
        {
            return false;
        }

        for (int i = 0; i < TeamMembers.Count; i++)
        {
            TeamMemberEventR2B mem = TeamMembers[i];

            if (mem.uuid != null && mem.uuid.Equals(id))
            {
                return true;
            }
        }

        return false;
    }
}
