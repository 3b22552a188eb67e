// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// What the game server sends with a scene creation request.
    /// </summary>
    public class GSCreateAreaData
    {
    }
}
