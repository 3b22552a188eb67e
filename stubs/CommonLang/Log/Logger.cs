// Stand-in for the zone engine (not the engine itself): only what this project uses.
using System;

namespace CommonLang.Log
{
    /// <summary>
    /// Writes each line with its level and the logger's name to the console.
    /// </summary>
    public class Logger
    {
        private readonly string mName;

        public Logger(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        public void Debug(string msg)
        {
            Write("DEBUG", msg, null);
        }

        public void Info(string msg)
        {
            Write("INFO", msg, null);
        }

        public void Log(string msg)
        {
            Write("LOG", msg, null);
        }

        public void Warn(string msg)
        {
            Write("WARN", msg, null);
        }

        public void Warn(string msg, Exception err)
        {
            Write("WARN", msg, err);
        }

        public void Error(string msg)
        {
            Write("ERROR", msg, null);
        }

        public void Error(string msg, Exception err)
        {
            Write("ERROR", msg, err);
        }

        private void Write(string level, string msg, Exception err)
        {
            Console.WriteLine(err == null
                ? string.Format("[{0}] {1}: {2}", level, mName, msg)
                : string.Format("[{0}] {1}: {2} {3}", level, mName, msg, err));
        }
    }
}
