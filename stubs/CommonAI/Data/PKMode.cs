// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum PKMode
    {
        None = 0,
        Camp = 1,
        Guild = 2,
        Team = 3,
        All = 4,
        Debuff = 5,
        Server = 6,
        PKMode_Self = 7,
    }
}
