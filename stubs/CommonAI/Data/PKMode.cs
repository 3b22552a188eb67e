// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum PKMode
    {
        None = 0,
        PKMode_Peace = None,
        Camp = 1,
        PKMode_Force = Camp,
        Guild = 2,
        PKMode_Guild = Guild,
        Team = 3,
        All = 4,
        PKMode_All = All,
        Debuff = 5,
        PKMode_Good = Debuff,
        Server = 6,
        PKMode_Group = Server,
        PKMode_Self = 7,
    }
}
