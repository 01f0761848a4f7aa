// Stand-in for the maker's SSH.Eula.Util library: only the members TallaNix calls.
using System;

namespace SSH.Eula.Util
{
    public static class ConsoleFns
    {
        // forceOut is accepted for the callers' sake; this stand-in always writes.
        public static void WriteLineWithTime(string text, bool forceOut)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
        }

        /// <summary>Same as WriteLineWithTime, with milliseconds in the time.</summary>
        public static void WriteLineWithTime2(string text, bool forceOut)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + text);
        }
    }
}
