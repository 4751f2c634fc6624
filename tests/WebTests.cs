using System;
using System.IO;
using System.Linq;
using System.Net.Http;

using Eco.WebServer.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Xunit;

namespace ModUtils.Tests
{
    /// <summary>
    /// Upper-cases the text, so the answer shows the request reached this controller rather than a
    /// static file.
    /// </summary>
    public class EchoController : ControllerBase
    {
        [HttpGet("test/echo/{text}")]
        public string Echo(string text) => text.ToUpperInvariant();
    }

    /// <summary>
    /// The server's web host, started once as the server starts it, after the test mod registered
    /// its controllers and static files.
    /// </summary>
    public class WebHostFixture : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder as the content root; Dispose deletes it with everything below.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory().FullName;
        readonly IHost host;
        public readonly HttpClient Client = new HttpClient();

        string Folder(string name, params string[] files)
        {
            var dir = Directory.CreateDirectory(Path.Combine(root, name)).FullName;
            // Each file holds its folder's name as text, so a response body shows which folder
            // served it.
            foreach (var file in files) File.WriteAllText(Path.Combine(dir, file), name);
            return dir;
        }

        static void Register(string dir, int priority) =>
            webUtils.RegisterStaticFileForWebserver(new StaticFileOptions { FileProvider = new PhysicalFileProvider(dir) }, priority);

        public WebHostFixture()
        {
            // wwwroot under the content root is the server's own web root, served by Startup's
            // UseStaticFiles.
            Folder("wwwroot", "zero.txt", "negative.txt");
            // Layout traced: high.txt is in "zero" and "high", zero.txt in wwwroot and "zero",
            // negative.txt in wwwroot and "negative", late.txt only in "negative".
            Register(Folder("zero", "high.txt", "zero.txt"), 0);
            Register(Folder("negative", "negative.txt", "late.txt"), -1);
            Register(Folder("high", "high.txt"), 5);
            webUtils.MarkAssemblyForMvc(typeof(EchoController).Assembly);

            // Logging providers are cleared to keep the console quiet; port 0 lets the system pick
            // a free port.
            host = Host.CreateDefaultBuilder()
                .ConfigureLogging(logging => logging.ClearProviders())
                .ConfigureWebHostDefaults(web => web.UseContentRoot(root).UseUrls("http://127.0.0.1:0").UseStartup<Startup>())
                .Build();
            host.Start();
            // The chosen port is known only after Start, so the address is read from the running
            // server.
            Client.BaseAddress = new Uri(host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
        }

        public void Dispose()
        {
            host.StopAsync().Wait();
            host.Dispose();
            Directory.Delete(root, true);
        }
    }

    public class WebTests : IClassFixture<WebHostFixture>
    {
        readonly HttpClient client;
        public WebTests(WebHostFixture fixture) { client = fixture.Client; }

        /// <summary>
        /// Blocks on the request; GetStringAsync throws on a non-success status, failing the test.
        /// </summary>
        string Get(string path) => client.GetStringAsync(path).Result;

        [Fact]
        public void TheMarkedAssemblysControllerAnswers()
        {
            Assert.Equal("MOD", Get("/test/echo/mod"));
        }

        [Fact]
        public void StaticFilesAreServedByPriorityAroundTheServersOwn()
        {
            // Priority 5 beats 0 for high.txt, 0 beats the server's own for zero.txt, the server's
            // own beats -1 for negative.txt, and late.txt is reached only through -1.
            Assert.Equal("high", Get("/high.txt"));
            Assert.Equal("zero", Get("/zero.txt"));
            Assert.Equal("wwwroot", Get("/negative.txt"));
            Assert.Equal("negative", Get("/late.txt"));
        }

        [Fact]
        public void RegistrationsAfterSetupThrow()
        {
            Assert.Throws<InvalidOperationException>(() => webUtils.MarkAssemblyForMvc(typeof(WebTests).Assembly));
            Assert.Throws<InvalidOperationException>(() => webUtils.RegisterStaticFileForWebserver(new StaticFileOptions(), 0));
        }
    }
}
