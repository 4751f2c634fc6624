/*
 * Lets mods add MVC controller assemblies and static-file middleware to Eco's web server by
 * patching Eco.WebServer.Web.Startup with Harmony. Each public register call records its input in
 * static state and applies its patch the first time it is called. When the server starts, the
 * patches read that state, set the completion flags and release it. Once a completion flag is set,
 * further registration of that kind throws InvalidOperationException, because the startup methods
 * have already run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using HarmonyLib;

namespace ModUtils
{
    public class webUtils
    {
        /// <summary>
        /// Ensure each Harmony patch is applied at most once, however many registrations arrive.
        /// </summary>
        static bool MVCInjected = false;
        static bool StaticFileInjected = false;

        /// <summary>
        /// Set by the patches when the server runs the patched startup methods. After that the
        /// collected state is nulled and registration is refused.
        /// </summary>
        static bool MvcRegistrationComplete = false;
        static bool StaticFileRegistrationComplete = false;

        static Harmony _harmonyInstance;
        static HarmonyLib.Harmony harmonyInstance { get { if (_harmonyInstance == null) { _harmonyInstance = new HarmonyLib.Harmony("prinetro.ModUtils");} return _harmonyInstance; } }
        static HashSet<Assembly> MvcAssemblies = new HashSet<Assembly>();
        /// <summary>
        /// The comparer sorts priorities in descending order and never returns 0, so Add accepts a
        /// repeated priority instead of throwing on a duplicate key. For example, priorities 0, 5
        /// and -3 are stored as 5, 0, -3.
        /// </summary>
        static SortedList<int, StaticFileOptions> StaticFileOptions =
            new SortedList<int, StaticFileOptions>(Comparer<int>.Create((a, b) => {int c = a.CompareTo(b); if (c == 0) { return 1; }; return -c;}));

        public static void MarkAssemblyForMvc(Assembly assembly)
        {
            if (MvcRegistrationComplete) { throw new InvalidOperationException("Webserver has already been set up. Run ModUtils.WebUtils.MarkAssemblyForMvc(System.Reflection.Assembly) before server initialization is started."); }
            MvcAssemblies.Add(assembly);
            ApplyMVCInjections();
        }

        public static void RegisterStaticFileForWebserver(StaticFileOptions options, int priority = 0)
        {
            if (StaticFileRegistrationComplete) { throw new InvalidOperationException("Webserver has already been set up. Run ModUtils.WebUtils.RegisterStaticFileForWebserver(Microsoft.AspNetCore.builder.StaticFileOptions, System.Int32) before server initialization is started."); }
            StaticFileOptions.Add(priority, options);
            ApplyStaticFileInjections();
        }

        static void ApplyMVCInjections()
        {
            if (MVCInjected) { return; }
            MVCInjected = true;

            MethodInfo original = typeof(Eco.WebServer.Web.Startup).GetMethod("ConfigureServices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance, null, new Type[] { typeof(IServiceCollection) }, null);
            var patch = typeof(webUtils).GetMethod("ConfigureServicesInj", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            // Applied as a postfix, so controllers are added after Eco's own ConfigureServices has
            // run.
            harmonyInstance.Patch(original, null, new HarmonyMethod(patch));
        }

        static void ApplyStaticFileInjections()
        {
            if (StaticFileInjected) { return; }
            StaticFileInjected = true;

            MethodInfo original = typeof(Eco.WebServer.Web.Startup).GetMethod("SetupStaticFiles", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance, null, new Type[] { typeof(IApplicationBuilder) }, null);
            var prefix = typeof(webUtils).GetMethod("SetupStaticFilesPrefixInj", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            var suffix = typeof(webUtils).GetMethod("SetupStaticFilesSuffixInj", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);

            // The prefix runs before Eco's own static-file setup and the suffix runs after it, and
            // the two split the options by the sign of their priority.
            harmonyInstance.Patch(original, new HarmonyMethod(prefix), new HarmonyMethod(suffix));
        }

        static void ConfigureServicesInj(IServiceCollection services)
        {
            MvcRegistrationComplete = true;

            // Add assemblies we need controllers from.
            foreach (Assembly webAssembly in MvcAssemblies)
            {
                // AddMvc is called again for every assembly, and each call adds that assembly as
                // an application part.
                services.AddMvc().AddApplicationPart(webAssembly);
            }
            MvcAssemblies = null; // Don't need it anymore, delete from memory.
        }

        // Priorities >= 0 are injected before "StaticFiles". (Eco.WebServer.Web.Startup.SetupStaticFiles Prefix)
        // Priorities < 0 are injected after "StaticFiles". (Eco.WebServer.Web.Startup.SetupStaticFiles Suffix)
        static void SetupStaticFilesPrefixInj(IApplicationBuilder appBuilder)
        {
            StaticFileRegistrationComplete = true;
            
            foreach (KeyValuePair<int, StaticFileOptions> fileOptions in StaticFileOptions)
            {
                // Because the list is descending, the first negative key means every remaining key
                // is negative, so returning ends the non-negative pass. With 5, 0 and -3, the
                // prefix applies 5 and then 0.
                if (fileOptions.Key < 0) { return; }               // Order <0 handled by suffix
                appBuilder.UseStaticFiles(fileOptions.Value);      // Inject static file    
            }
        }

        static void SetupStaticFilesSuffixInj(IApplicationBuilder appBuilder)
        {
            StaticFileRegistrationComplete = true;
            
            foreach (KeyValuePair<int, StaticFileOptions> fileOptions in StaticFileOptions)
            {
                // Negative priorities keep the descending order too, so -1 is applied before -3.
                if (fileOptions.Key < 0)                           // Order <0
                {
                    appBuilder.UseStaticFiles(fileOptions.Value);  // Inject static file    
                }
            }
            // Released after the last pass. The completion flag set above makes later registration
            // throw before it can reach this null list.
            StaticFileOptions = null;
        }
    }
}
