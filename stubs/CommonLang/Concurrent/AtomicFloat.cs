// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.Concurrent
{
    /// <summary>
    /// Shared float value (a progress percent in the editor hooks).
    /// </summary>
    public class AtomicFloat
    {
        public volatile float Value;
    }
}
