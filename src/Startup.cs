/*
 * Builds the app's own configuration and registers the common, versioning, metadata, Swagger and
 * logging services. It also sets up the request pipeline, which ends in attribute-routed
 * controllers.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.Logging.Business;
using GALREVAN.Metadata.Business;
using GALREVAN.Framework.LoggingConfiguration;

namespace GALREVAN.Metadata.ExportApis;

public class Startup
{
    public Startup(IWebHostEnvironment env)
    {
        // This configuration is built separately from the host's, and it is the one that
        // ConfigureServices and Configure read.
        var builder = env.CreateDefaultConfigurationBuilder()
            .AddLogging();

        if (env.IsDevelopment())
        {
            // User secrets are added only in Development, after the default sources, so they
            // override those there.
            builder.AddUserSecrets<Startup>();
        }

        Configuration = builder.Build();
    }

    public IConfiguration Configuration { get; }

    public void ConfigureServices(IServiceCollection services)
    {
        services.RegisterCommonServiceComponents(Configuration);
        services.RegisterApiVersioningComponents();
        services.RegisterMetadataContentComponents(Configuration);
        // The Swagger XML documentation file is expected to share the assembly's name, for example
        // "GALREVAN.Metadata.ExportApis.xml".
        services.RegisterSwaggerServiceComponents(Configuration, Assembly.GetExecutingAssembly().GetName().Name + ".xml");
        services.RegisterLoggingComponents(Configuration);
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IHttpContextAccessor contextAccessor)
    {
        // Registered first so it can show exceptions thrown by any later middleware.
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }

        app.UseHttpsRedirection();
        app.UseSwaggerConfig(Configuration);
        app.UseFrameworkLogging(Configuration, contextAccessor);
        app.UseCommonConfig();

        // Maps the attribute routes of controllers such as the metaclass import and export ones.
        app.UseEndpoints(endpoints => { endpoints.MapControllers(); });
    }
}
