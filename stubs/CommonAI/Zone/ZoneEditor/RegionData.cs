// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;
using System.Collections.Generic;

namespace CommonAI.Zone.ZoneEditor
{
    /// <summary>
    /// A named round region of a scene with its abilities.
    /// </summary>
    public class RegionData
    {
        public string Name;
        public float X;
        public float Y;
        public float Radius;
        public List<AbilityData> Abilities = new List<AbilityData>();
    }

    /// <summary>
    /// Something a region does; the game derives its own.
    /// </summary>
    public class AbilityData
    {
    }

    /// <summary>
    /// Marks a region as the start (and rebirth) point of a force.
    /// </summary>
    public class StartAbilityData : AbilityData
    {
        public int START_Force;
    }
}
