// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonAI.Zone.Formula
{
    /// <summary>
    /// Base of the plug-in's unit virtuals.
    /// </summary>
    public class VirtualUnitBase
    {
        public VirtualUnitBase()
        {
        }

        public void FormatLog(string txt, params object[] args)
        {
            Console.WriteLine(args == null || args.Length == 0 ? txt : string.Format(txt, args));
        }
    }
}
