// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    /// <summary>
    /// Four card kinds 0..3; NONE/Null/Max (4) is "no card" and the count of kinds.
    /// </summary>
    public enum CardType : byte
    {
        Card0 = 0,
        Card1 = 1,
        Card2 = 2,
        Card3 = 3,
        NONE = 4,
        Max = NONE,
    }
}
