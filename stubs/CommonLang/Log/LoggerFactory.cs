// Stand-in for the zone engine (not the engine itself): only what this project uses.
namespace CommonLang.Log
{
    public static class LoggerFactory
    {
        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }
    }
}
