/*
 * Prints debug messages to the game log only for assemblies that opted in through
 * EnableDebugPrints. debugEnabled is a shared quick check that turns true on the first opt-in and
 * is never set back to false.
 */
using System.Collections.Generic;
using System.Reflection;
using Eco.Shared.Localization;
using Eco.Shared.Utils;

namespace ModUtils
{
    public class debug
    {
        public static bool debugEnabled { get; private set; } = false;
        private static HashSet<Assembly> debugEnabledAssemblies = new HashSet<Assembly>();

        public static void EnableDebugPrints(Assembly assembly) {
            debugEnabled = true;
            debugEnabledAssemblies.Add(assembly);
        }

        public static void PrintDebugLine(string message)
        {
            if (!debugEnabled) { return; }
            // GetCallingAssembly identifies the assembly that called this method, so one mod's
            // opt-in does not enable another mod's prints.
            if (!debugEnabledAssemblies.Contains(Assembly.GetCallingAssembly())) { return; }
            Log.WriteWarningLine(Localizer.DoStr(message));
        }
        public static void PrintDebug(string message)
        {
            if (!debugEnabled) { return; }
            if (!debugEnabledAssemblies.Contains(Assembly.GetCallingAssembly())) { return; }
            Log.WriteWarning(Localizer.DoStr(message));
        }
    }
}
