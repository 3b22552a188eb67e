// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Zone
{
    /// <summary>
    /// A player's unit focuses a target.
    /// </summary>
    public class PlayerFocuseTargetEvent : ObjectEvent
    {
        public uint TargetObjID;
        public SkillTemplate.CastTarget ExpectTarget;

        public PlayerFocuseTargetEvent(uint objectID, uint targetObjID, SkillTemplate.CastTarget expectTarget) : base(objectID)
        {
            TargetObjID = targetObjID;
            ExpectTarget = expectTarget;
        }
    }
}
