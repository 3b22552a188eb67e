// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum PKLevel
    {
        NONE = 0,
        PKLEVEL_1 = NONE,
        PKLevel_White = NONE,
        BLACK_NAME = 1,
        YELLOW = 2,
        RED = 3,
    }
}
