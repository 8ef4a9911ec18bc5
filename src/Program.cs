/*
 * Starts the web host with Startup and logs to the console through Serilog, from before the host
 * is built until shutdown.
 */
using Serilog;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.LoggingConfiguration;

namespace GALREVAN.Metadata.ExportApis;

public class Program
{
    public static void Main(string[] args)
    {
        // Set before the host is built, so failures during configuration or startup are still
        // logged.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
            .Enrich.FromLogContext()
            .WriteTo.Console()
            .CreateLogger();

        try
        {
            Log.Information("Metadata is starting...");
            CreateHostBuilder(args).Build().Run();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Error Metadata: Host terminated unexpectedly");
        }
        finally
        {
            // Flushes buffered log events; runs on normal exit and after a fatal error alike.
            Log.CloseAndFlush();
        }
    }

    public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
            .ConfigureAppConfiguration((hostingContext, config) =>
            {
                var env = hostingContext.HostingEnvironment;

                // Environment variables are added last, so they override values from the earlier
                // sources.
                config.CreateDefaultConfigurationBuilder(env)
                      .AddLogging()
                      .AddEnvironmentVariables();
            })
            .ConfigureWebHostDefaults(webBuilder => { webBuilder.UseStartup<Startup>(); });
}
