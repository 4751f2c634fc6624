/*
 * Stand-in for the game server: the ASP.NET Core startup class of its web host. Mods patch
 * ConfigureServices and SetupStaticFiles, binding the parameters "services" and "appBuilder" by name.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Eco.WebServer.Web
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddMvc();
        }

        public void Configure(IApplicationBuilder app)
        {
            SetupStaticFiles(app);
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }

        /// <summary>Serves the server's own web root.</summary>
        void SetupStaticFiles(IApplicationBuilder appBuilder)
        {
            appBuilder.UseStaticFiles();
        }
    }
}
