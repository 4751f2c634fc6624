using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using Xunit;

namespace ModUtils.Tests
{
    /// <summary>
    /// Runs serially with the other tests that read the console, because ConsoleLog swaps
    /// Console.Out for the whole process.
    /// </summary>
    [Collection("Console")]
    public class AssemblyResolveTests
    {
        /// <summary>A mod's assembly that holds the given assemblies as manifest resources.</summary>
        class ModAssembly : Assembly
        {
            readonly Dictionary<string, byte[]> resources;
            public ModAssembly(Dictionary<string, byte[]> resources) { this.resources = resources; }
            public override string FullName => "TestMod";
            public override string[] GetManifestResourceNames() => resources.Keys.ToArray();
            /// <summary>
            /// Each call returns a new stream over the same bytes, so the resource can be read more
            /// than once.
            /// </summary>
            public override Stream GetManifestResourceStream(string name) => new MemoryStream(resources[name]);
        }

        /// <summary>An assembly of the given name and version that holds one empty type.</summary>
        static byte[] MakeAssembly(string name, int version, string typeName)
        {
            var builder = new PersistedAssemblyBuilder(new AssemblyName(name) { Version = new Version(version, 0, 0, 0) }, typeof(object).Assembly);
            // The type is completed so that it is written into the saved image, where GetType can
            // later find it.
            builder.DefineDynamicModule(name).DefineType(typeName, TypeAttributes.Public).CreateType();
            var stream = new MemoryStream();
            builder.Save(stream);
            return stream.ToArray();
        }

        static void Register(string name, int version, string typeName)
        {
            // For "VersionedLib" the resource is named "libs.VersionedLib.dll", the name then
            // passed to registration.
            var mod = new ModAssembly(new Dictionary<string, byte[]> { ["libs." + name + ".dll"] = MakeAssembly(name, version, typeName) });
            assemblyResolve.RegisterEmbeddedAssembly(mod, "libs." + name + ".dll");
        }

        [Fact]
        public void LoadingARegisteredNameGetsTheEmbeddedCopy()
        {
            Register("EmbeddedLib", 1, "EmbeddedType");
            // No file of this name exists on disk, so the load can only succeed through the
            // registered resource; finding EmbeddedType confirms that copy was loaded.
            Assert.NotNull(Assembly.Load("EmbeddedLib").GetType("EmbeddedType"));
        }

        [Fact]
        public void OfTwoRegistrationsWithOneNameTheHigherVersionWins()
        {
            // Order matters here: version 1, then 2, then an equal 2 and a lower 1 follow, and
            // only "Higher" may be found, so neither an equal nor a lower later registration
            // replaces the earlier one.
            Register("VersionedLib", 1, "First");
            Register("VersionedLib", 2, "Higher");
            Register("VersionedLib", 2, "Equal");
            Register("VersionedLib", 1, "Lower");
            Assert.NotNull(Assembly.Load("VersionedLib").GetType("Higher"));
        }

        [Fact]
        public void AResourceNameTheAssemblyLacksThrows()
        {
            var mod = new ModAssembly(new Dictionary<string, byte[]> { ["libs.Other.dll"] = MakeAssembly("Other", 1, "OtherType") });
            // The named resource is absent from the mod, and the test expects the failure at
            // registration time, not at load.
            Assert.Throws<FileNotFoundException>(() => assemblyResolve.RegisterEmbeddedAssembly(mod, "libs.Missing.dll"));
        }

        [Fact]
        public void AnUnregisteredNameStaysUnresolvedAndEachStepIsLogged()
        {
            Register("LoggedLib", 1, "LoggedType");
            // The flag is global; the finally block turns it off again so other tests do not log.
            assemblyResolve.LogAssemblyResolveEvents = true;
            string log;
            try
            {
                log = ConsoleLog.Capture(() =>
                {
                    Assembly.Load("LoggedLib");
                    Assert.Throws<FileNotFoundException>(() => Assembly.Load("UnregisteredLib"));
                });
            }
            finally { assemblyResolve.LogAssemblyResolveEvents = false; }

            // The pattern allows the full display name, with version and culture, after
            // "LoggedLib".
            Assert.Matches("Assembly: \"LoggedLib[^\"]*\" Not resolved.", log);
            Assert.Contains("Found registered assembly: LoggedLib, Version=1.0.0.0", log);
            Assert.Contains("Assembly: \"UnregisteredLib\" was not registered.", log);
        }
    }
}
