// Stand-in for the zone engine (not the engine itself): only what this project uses.
using CommonAI.Data;

namespace CommonAI.data
{
    /// <summary>
    /// A unit's card module.
    /// </summary>
    public interface ICardModule
    {
        ICardData GetCardInterface();
    }

    /// <summary>
    /// The cards a unit holds.
    /// </summary>
    public interface ICardData
    {
        int GetCardNums();
        CardType GetCardData(int index);
    }
}
