/*
 * Does the game server's part on the stand-in in stubs/, and makes each library call once as a mod
 * would. Start: dotnet run --project example -- --urls http://127.0.0.1:5080
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using ByteSizeLib;
using Eco.Core.IoC;
using Eco.Core.Plugins.Interfaces;
using Eco.Gameplay.Items;
using Eco.Gameplay.Objects;
using Eco.Shared.Math;
using Eco.WebServer.Web;
using Eco.World;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using ModUtils;

// The server: create each plugin class of the library's assembly and read its status.
foreach (var type in typeof(debug).Assembly.GetTypes().Where(t => typeof(IModKitPlugin).IsAssignableFrom(t) || typeof(IServerPlugin).IsAssignableFrom(t)))
    Console.WriteLine($"Plugin {type.Name}: status \"{(Activator.CreateInstance(type) as IModKitPlugin)?.GetStatus()}\"");

// The server: its world, with a row of blocks and a row of objects above them.
var manager = new WorldObjectManager();
ServiceHolder<IWorldObjectManager>.Obj = manager;
for (int x = 0; x < 4; x++)
{
    World.SetBlock(new Vector3i(x, 0, 0));
    manager.Add(new WorldObject(new Vector3i(x, 1, 0)));
}

// The mod.
debug.EnableDebugPrints(typeof(Program).Assembly);
debug.PrintDebugLine("Debug prints are on for the example mod.");

assemblyResolve.LogAssemblyResolveEvents = true;
assemblyResolve.RegisterEmbeddedAssembly(typeof(Program).Assembly, "ByteSize.dll");
Console.WriteLine($"From the embedded ByteSize: 1536 bytes are {FormatSize(1536)}");
Console.WriteLine($"ModUtils version: {assemblyResolve.GetVersion()}");

Console.WriteLine($"Area of (12, 3): {worldUtils.getAreaFromPos(new Vector2i(12, 3))}");
Console.WriteLine($"Area of (-3, 7): {worldUtils.getAreaFromPos(new Vector2i(-3, 7))}");

worldUtils.ClearArea(new Vector3i(1, 0, 0), new Vector3i(2, 1, 0));
Console.WriteLine("Objects left: " + string.Join(" ", manager.All.Select(o => o.Position3i)));
Console.WriteLine("Blocks left: " + string.Join(" ", Enumerable.Range(0, 4).Select(x => new Vector3i(x, 0, 0)).Where(World.HasBlock)));

var backpack = new Inventory();
var pouch = new Inventory { Parent = new Inventory { Parent = backpack } };
Console.WriteLine($"Backpack holds the pouch: {inventoryUtils.IsParentOf(backpack, pouch)}");
Console.WriteLine($"Pouch holds the backpack: {inventoryUtils.IsParentOf(pouch, backpack)}");

webUtils.MarkAssemblyForMvc(typeof(Program).Assembly);
var files = new EmbeddedFileProvider(typeof(Program).Assembly, "example.web");
webUtils.RegisterStaticFileForWebserver(new StaticFileOptions { FileProvider = files }, 0);
webUtils.RegisterStaticFileForWebserver(new StaticFileOptions { FileProvider = files, RequestPath = "/late" }, -1);

// The server: its web host, on the URL given by --urls.
Host.CreateDefaultBuilder(args)
    .ConfigureWebHostDefaults(web => web.UseContentRoot(AppContext.BaseDirectory).UseStartup<Startup>())
    .Build().Run();

// Kept out of the code above, so that ByteSize is needed only once it is registered.
[MethodImpl(MethodImplOptions.NoInlining)]
static string FormatSize(long bytes) => ByteSize.FromBytes(bytes).ToString();
