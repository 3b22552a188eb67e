// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.Protocol
{
    /// <summary>
    /// Marker for a message sent to a player.
    /// </summary>
    public interface IMessage
    {
    }
}
