// Stand-in for ReflectionStudio.Core.Events.Tracer, the host program's log, which is not
// part of this repository: it writes each message to standard error.
using System;

namespace ReflectionStudio.Core.Events
{
    public static class Tracer
    {
        public static void Error(string stackTrace, Exception ex)
        {
            Console.Error.WriteLine("ERROR " + ex.Message + Environment.NewLine + stackTrace);
        }

        public static void Verbose(string label, string message)
        {
            Console.Error.WriteLine(label + ": " + message);
        }
    }
}
