/*
 * Loads assemblies that a mod ships as embedded resources and hands them to the runtime when
 * normal assembly resolution fails. RegisterEmbeddedAssembly reads the named resource into memory,
 * loads it and stores it in a shared dictionary keyed by simple name. On first use it also
 * attaches one AppDomain AssemblyResolve handler. That handler first looks for an already loaded
 * assembly whose string form equals the requested short name, then falls back to the registered
 * copy, and otherwise returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Eco.Shared.Utils;
using Eco.Shared.Localization;

namespace ModUtils
{
    public class assemblyResolve
    {
        public static Version GetVersion()
        {
            return typeof(assemblyResolve).Assembly.GetName().Version;
        }

        /// <summary>
        /// Registers an embedded assembly
        /// </summary>
        /// <param name="assembly">The assembly that registers</param>
        /// <param name="path">path to the embedded assembly relative to the assembly invoking this</param>
        public static void RegisterEmbeddedAssembly(Assembly assembly, string path)
        {
            // The resource name must equal the path exactly, because names are compared as plain
            // strings.
            foreach(string resourceName in assembly.GetManifestResourceNames())
            {
                if (resourceName != path) continue;
                using Stream stream = assembly.GetManifestResourceStream(resourceName);
                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);
                Assembly resolvedAsm = Assembly.Load(assemblyData);
                AssemblyName resolvedAsmName = resolvedAsm.GetName();
                // When an assembly with the same simple name was registered earlier, the newer
                // version wins. For example, 1.0 registered and 1.2 arriving replaces it, while
                // 0.9 or an equal 1.0 leaves the earlier copy in place.
                if (registeredAssemblies.ContainsKey(resolvedAsmName.Name)) {
                    Assembly oldAssemblyCopy = registeredAssemblies[resolvedAsmName.Name];
                    if(resolvedAsmName.Version > oldAssemblyCopy.GetName().Version) registeredAssemblies[resolvedAsmName.Name] = resolvedAsm;
                }
                else
                    registeredAssemblies[resolvedAsm.GetName().Name] = resolvedAsm;
                // The handler is attached only once the dictionary holds an entry.
                AddAssemblyResolve();
                return;
            }
            // This is reached only when no manifest resource name matched the path.
            throw new FileNotFoundException($"The assembly {assembly} did not contain an embeded assembly at {path}");
        }
        /// <summary>
        /// Makes sure the resolve handler is attached at most once, however many assemblies get
        /// registered.
        /// </summary>
        static bool AssemblyResolveAdded = false;
        /// <summary>
        /// Keys are simple names with no version, culture or token, so each name can hold only one
        /// assembly.
        /// </summary>
        static Dictionary<string, Assembly> registeredAssemblies = new Dictionary<string, Assembly>();
        public static bool LogAssemblyResolveEvents { get; set; } = false;
        static void AddAssemblyResolve()
        {
            if (AssemblyResolveAdded) return;
            AssemblyResolveAdded = true;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                    {
                        var commaIndex = args.Name.IndexOf(",");
                        var assemblyName = commaIndex < 0 ? args.Name : args.Name.Substring(0, commaIndex);
                        try {
                            if (LogAssemblyResolveEvents) {
                                Log.WriteWarningLineLocStr($"Assembly: \"{args.Name}\" Not resolved.");
                                Log.WriteWarningLineLocStr($"\tRequested by: \"{args.RequestingAssembly}");
                            }

                            foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
                                if (loadedAssembly.ToString() == assemblyName) {
                                    if (LogAssemblyResolveEvents) Log.WriteWarningLineLocStr("\tAssembly already loaded!\n");
                                    return loadedAssembly;
                                }

                            // Returning null lets the runtime try other handlers or report the
                            // load failure.
                            if (!registeredAssemblies.ContainsKey(assemblyName)) {
                                if (LogAssemblyResolveEvents) Log.WriteWarningLineLocStr($"Assembly: \"{assemblyName}\" was not registered.\n");
                                return null;
                            }
                            else {
                                if (LogAssemblyResolveEvents) Log.WriteWarningLineLocStr($"\tFound registered assembly: {registeredAssemblies[assemblyName]}\n");
                                return registeredAssemblies[assemblyName];
                            }

                        }
                        catch {
                            return null;
                        }
                    };
        }
    }
}
