// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.XCSV
{
    /// <summary>
    /// Describes a sheet exported to csv by the editor (type only here).
    /// </summary>
    public class XCSVMeta
    {
    }
}
