// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    public class UnitLaunchSkillAction : ObjectAction
    {
        public int SkillID;
    }

    public class UnitPickObjectAction : ObjectAction
    {
        public uint PickableObjectID;
    }

    public class UnitGuardAction : ObjectAction
    {
        public bool guard;
        public string reason;
    }

    public class UnitFollowAction : ObjectAction
    {
        public bool follow;
    }

    public class UnitFocuseTargetAction : ObjectAction
    {
        public uint targetUnitID;
    }

    public class UnitAxisAction : ObjectAction
    {
    }

    public class UnitMoveAction : ObjectAction
    {
    }
}
