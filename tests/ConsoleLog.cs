/*
 * Swaps Console.Out for a StringWriter while an action runs and returns what was written,
 * restoring the previous writer even if the action throws.
 */
using System;
using System.IO;

using Xunit;

namespace ModUtils.Tests
{
    /// <summary>Tests that read the server log (the console) run alone.</summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection { }

    static class ConsoleLog
    {
        public static string Capture(Action action)
        {
            var previous = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(previous); }
            return log.ToString();
        }
    }
}
