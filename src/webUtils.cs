/*
 * Lets mods add MVC controllers and static-file middleware to the server's ASP.NET Core host by
 * patching Eco.WebServer.Web.Startup with Harmony. Registration calls gather assemblies and
 * options into static collections and apply each patch once, on first use. When the host runs
 * ConfigureServices and SetupStaticFiles, the injected methods consume the collections, set the
 * completion flags and drop the collections. Registration must therefore finish before the web
 * server is configured, and later calls throw.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Eco.WebServer.Web;

using HarmonyLib;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

using Eco.Shared.Utils;
using Eco.Shared.Localization;
using System.IO;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Embedded;

namespace ModUtils
{
    public class webUtils
    {
        /// <summary>
        /// The Injected flags keep each Harmony patch from being applied twice. The
        /// RegistrationComplete flags are set only from inside the patched methods.
        /// </summary>
        static bool MVCInjected = false;
        static bool StaticFileInjected = false;
        static bool MvcRegistrationComplete = false;
        static bool StaticFileRegistrationComplete = false;
        static private Harmony _harmonyInstance;
        static private Harmony harmonyInstance
		{
			get
			{
				if (_harmonyInstance == null) {
					_harmonyInstance = new Harmony("prinetro.ModUtils");
				}
				return _harmonyInstance;
			}
		}

        static HashSet<Assembly> MvcAssemblies = new HashSet<Assembly>(); 
        /// <summary>
        /// The comparer sorts keys in descending order and never reports two keys as equal, so
        /// duplicate priorities are accepted. For example, priorities 5, 0 and -3 enumerate as 5,
        /// 0, -3.
        /// </summary>
        static SortedList<int, StaticFileOptions> StaticFileOptions = new SortedList<int, StaticFileOptions>(Comparer<int>.Create((a, b) => {
            int ret = a.CompareTo(b);
            if (ret == 0) return 1;
            else return -ret;
        }));
        public static void MarkAssemblyForMvc(Assembly assembly)
        {
            if(MvcRegistrationComplete) throw new InvalidOperationException("Webserver has already been set up. Run ModUtils.WebUtils.MarkAssemblyForMvc(System.Reflection.Assembly) before server initialization is started.");
            MvcAssemblies.Add(assembly);
            ApplyMVCInjections();
        }
        public static void RegisterStaticFileForWebserver(StaticFileOptions options, int priority = 0)
        {
            if (StaticFileRegistrationComplete) throw new InvalidOperationException("Webserver has already been set up. Run ModUtils.WebUtils.RegisterStaticFileForWebserver(Microsoft.AspNetCore.builder.StaticFileOptions, System.Int32) before server initialization is started.");
            StaticFileOptions.Add(priority, options);
            ApplyStaticFileInjections();
        }
        static void ApplyMVCInjections()
        {
            if (MVCInjected) return;
            MVCInjected = true;
            // Finds ConfigureServices(IServiceCollection) at any visibility and attaches the
            // injection as a postfix only, so it runs after the server's own service setup.
            // Harmony binds the patch parameter by name, so it must stay "services".
            var realConfigureServices = typeof(Eco.WebServer.Web.Startup).GetMethod("ConfigureServices", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public, null, new Type[]{typeof(IServiceCollection)}, null);
            var injectConfigureServices = typeof(webUtils).GetMethod("ConfigureServicesInj", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);
            harmonyInstance.Patch(realConfigureServices, null, new HarmonyMethod(injectConfigureServices));
        }

        static void ApplyStaticFileInjections()
        {
            if (StaticFileInjected) return;
            StaticFileInjected = true;
            var realSetupStaticFiles = typeof(Eco.WebServer.Web.Startup).GetMethod("SetupStaticFiles", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(IApplicationBuilder) }, null);
            var injectSetupStaticFilesPrefix = typeof(webUtils).GetMethod("SetupStaticFilesPrefixInj", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);
            var injectSetupStaticFilesSuffix = typeof(webUtils).GetMethod("SetupStaticFilesSuffixInj", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public);
            // A prefix and a postfix wrap SetupStaticFiles. Options with a non-negative priority
            // go in before the server's own static files, and negative ones go in after.
            harmonyInstance.Patch(realSetupStaticFiles, new HarmonyMethod(injectSetupStaticFilesPrefix), new HarmonyMethod(injectSetupStaticFilesSuffix));
        }

        static void ConfigureServicesInj(IServiceCollection services)
        {
            MvcRegistrationComplete = true;
            foreach (var webAssembly in MvcAssemblies)
                services.AddMvc().AddApplicationPart(webAssembly);
            // The set is dropped after use. Later MarkAssemblyForMvc calls throw on the completion
            // flag before they reach it.
            MvcAssemblies = null;
        }

        static void SetupStaticFilesPrefixInj(IApplicationBuilder appBuilder)
        {
            StaticFileRegistrationComplete = true;
            foreach (var fileOptions in StaticFileOptions) {
                // Keys are in descending order, so the first negative key means every remaining
                // key is negative and belongs to the suffix.
                if (fileOptions.Key < 0) break;
                appBuilder.UseStaticFiles(fileOptions.Value);
            }
        }

        static void SetupStaticFilesSuffixInj(IApplicationBuilder appBuilder)
        {
            StaticFileRegistrationComplete = true;
            foreach (var fileOptions in StaticFileOptions) {
                // Non-negative priorities were already added in the prefix. With 5, 0 and -3, the
                // prefix adds 5 then 0, and this loop adds only -3.
                if (fileOptions.Key >= 0) continue;
                appBuilder.UseStaticFiles(fileOptions.Value);
            }
            // Dropped after the suffix runs. Later registrations are stopped by the completion
            // flag.
            StaticFileOptions = null;
        }
    }
}
