/*
 * Loads assemblies embedded as manifest resources and serves them from one
 * AppDomain.AssemblyResolve handler, which is installed on the first registration.
 * RegisterEmbeddedAssembly fills a static registry keyed by simple name and then calls
 * AddAssemblyResolve. The handler reads that same registry each time the runtime fails to bind a
 * name, so assemblies registered after it is installed are still found.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using Eco.Shared.Utils;


namespace ModUtils
{
    public class assemblyResolve
    {
        /// <summary>
        /// Guards AddAssemblyResolve so the handler is subscribed only once, however many
        /// assemblies are registered.
        /// </summary>
        static bool AssemblyResolveAdded = false;
        /// <summary>
        /// Keyed by simple assembly name, without version or culture, which matches the name the
        /// handler extracts from each request.
        /// </summary>
        static Dictionary<string, Assembly> registeredAssemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// When true, the resolve handler writes each unresolved request and its outcome to the log
        /// as warnings.
        /// </summary>
        public static bool LogAssemblyResolveEvents { get; set; } = false;

        public static Version GetVersion()
        {
            return typeof(assemblyResolve).Assembly.GetName().Version;
        }
        
        public static void RegisterEmbeddedAssembly(Assembly assembly, string path)
        {
            // The resource name must equal path exactly. The first match is loaded and the method
            // returns; with no match it throws FileNotFoundException.
            foreach (var resource in assembly.GetManifestResourceNames())
            {
                if (resource == path)
                {
                    using Stream stream = assembly.GetManifestResourceStream(resource);
                    byte[] assemblyBinary = new byte[stream.Length];
                    stream.Read(assemblyBinary, 0, assemblyBinary.Length);
                    // The bytes are loaded into the domain before the version check, so a lower
                    // version is still loaded even when the registry keeps the existing entry.
                    Assembly regAssembly = Assembly.Load(assemblyBinary);
                    AssemblyName regAssemblyName = regAssembly.GetName();

                    if (registeredAssemblies.ContainsKey(regAssemblyName.Name))
                    {
                        Assembly existingAssembly = registeredAssemblies[regAssemblyName.Name];
                        // Only a strictly higher version replaces the entry. Registering 1.2 and
                        // then 1.1 keeps 1.2, and an equal version keeps the first one.
                        if (regAssemblyName.Version > existingAssembly.GetName().Version)
                        {
                            registeredAssemblies[regAssemblyName.Name] = regAssembly;
                        }
                    }
                    else
                    {
                        registeredAssemblies[regAssembly.GetName().Name] = regAssembly;
                    }

                    AddAssemblyResolve();
                    return;
                }
            }
                    
            throw new FileNotFoundException("The assembly " + assembly + " did not contain an embeded assembly at " + path);
        }        

        static void AddAssemblyResolve()
        {
            if (AssemblyResolveAdded) { return; }
            AssemblyResolveAdded = true;

            AppDomain.CurrentDomain.AssemblyResolve += (s, args) =>
            {
                int commaIndex = args.Name.IndexOf(",");
                string assemName = commaIndex < 0 ? args.Name : args.Name.Substring(0, commaIndex);
                try
                {
                    if (LogAssemblyResolveEvents)
                    {
                        Log.WriteWarningLineLocStr("Assembly: \"" + args.Name + "\" Not resolved.");                        
                        Log.WriteWarningLineLocStr("\tRequested by: \"" + args.RequestingAssembly?.ToString());
                    }

                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assembly.ToString() == assemName)
                        {
                            if (LogAssemblyResolveEvents)                            
                                Log.WriteWarningLineLocStr("\tAssembly already loaded!\n");
                            return assembly;
                        }
                    }
                    // An unknown name returns null, so the runtime treats the bind as failed. Any
                    // exception inside the handler also yields null instead of propagating.
                    if (!registeredAssemblies.ContainsKey(assemName))
                    {
                        if (LogAssemblyResolveEvents)                        
                            Log.WriteWarningLineLocStr("Assembly: \"" + assemName + "\" was not registered.\n");
                        return null;
                    }

                    if (LogAssemblyResolveEvents)                    
                        Log.WriteWarningLineLocStr("\tFound registered assembly: " + registeredAssemblies[assemName]?.ToString() + "\n");
                    
                    return registeredAssemblies[assemName];
                }
                catch { return null; }
            };
        }
    }
}
