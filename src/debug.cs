/*
 * Gates debug log output per assembly. EnableDebugPrints turns on a global flag and adds the given
 * assembly to a shared set. The print methods write a warning only when the flag is set and the
 * assembly that called them is in that set.
 */
using System;
using System.Collections.Generic;

using Eco.Core.Plugins.Interfaces;
using Eco.Shared.Localization;
using Eco.Shared.Utils;
using Eco.Shared.Math;
using Eco.Gameplay.Objects;
using Eco.World;

namespace ModUtils
{
    public class debug:IModKitPlugin, IServerPlugin
    {
		/// <summary>
		/// Becomes true on the first enablement and is never reset, giving a cheap early exit
		/// before the set lookup.
		/// </summary>
		public static bool debugEnabled { get; private set; } = false;

        static HashSet<System.Reflection.Assembly> debugEnabledAssemblies = new HashSet<System.Reflection.Assembly>();
        public static void EnableDebugPrints(System.Reflection.Assembly assembly)
        {
            debugEnabled = true;
            debugEnabledAssemblies.Add(assembly);
        }
        public static void PrintDebugLine(string message)
		{
            if (!debugEnabled)return;
            // GetCallingAssembly returns the assembly whose code called this method, so output
            // from mods that never enabled debug stays silent.
            if (!debugEnabledAssemblies.Contains(System.Reflection.Assembly.GetCallingAssembly())) return;
            Log.WriteWarningLine(Localizer.DoStr(message));
		}

        public static void PrintDebug(string message)
        {
            if (!debugEnabled) return;
            if (!debugEnabledAssemblies.Contains(System.Reflection.Assembly.GetCallingAssembly())) return;
            Log.WriteWarning(Localizer.DoStr(message));
        }

        public string GetStatus()
        {
            // The plugin reports an empty status string.
            return "";
        }
    }
}
