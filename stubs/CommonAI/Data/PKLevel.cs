// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum PKLevel
    {
        NONE = 0,
        BLACK_NAME = 1,
        YELLOW = 2,
        RED = 3,
    }
}
