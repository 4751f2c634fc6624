/*
 * Checks that the library holds exactly one type that is both a mod kit plugin and a server
 * plugin, and that debug prints appear only once the calling assembly has enabled them.
 */
using System;

using Eco.Core.Plugins.Interfaces;
using Xunit;

namespace ModUtils.Tests
{
    [Collection("Console")]
    public class DebugTests
    {
        [Fact]
        public void TheLibraryHoldsAServerPluginWithAnEmptyStatus()
        {
            // Assert.Single fails on zero or on several such types.
            var type = Assert.Single(typeof(debug).Assembly.GetTypes(), t => typeof(IModKitPlugin).IsAssignableFrom(t) && typeof(IServerPlugin).IsAssignableFrom(t));
            Assert.Equal("", ((IModKitPlugin)Activator.CreateInstance(type)).GetStatus());
        }

        [Fact]
        public void PrintsAreWrittenOnlyForAssembliesThatEnabledThem()
        {
            Assert.Equal("", ConsoleLog.Capture(() => debug.PrintDebugLine("before any enabling")));

            debug.EnableDebugPrints(typeof(Assert).Assembly);
            // Enabling xunit's assembly leaves this print silent, because the print comes from the
            // test assembly.
            Assert.Equal("", ConsoleLog.Capture(() => debug.PrintDebugLine("from an assembly that did not enable")));

            debug.EnableDebugPrints(typeof(DebugTests).Assembly);
            Assert.Equal("line" + Environment.NewLine, ConsoleLog.Capture(() => debug.PrintDebugLine("line")));
            // PrintDebug writes the text without a line end, unlike PrintDebugLine.
            Assert.Equal("no line end", ConsoleLog.Capture(() => debug.PrintDebug("no line end")));
        }
    }
}
