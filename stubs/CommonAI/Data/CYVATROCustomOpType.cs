// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonAI.Data
{
    public enum CYVATROCustomOpType
    {
        CONTROL,
        AS_CANCEL_GUARD,
    }
}
