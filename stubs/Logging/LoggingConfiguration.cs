// Stand-in for the maker's GALREVAN.Framework: the logging settings file and the request log.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Serilog;

namespace GALREVAN.Framework.LoggingConfiguration;

public static class LoggingConfigurationExtensions
{
    /// <summary>Adds the optional logging.json settings file.</summary>
    public static IConfigurationBuilder AddLogging(this IConfigurationBuilder builder) =>
        builder.AddJsonFile("logging.json", optional: true);

    /// <summary>Logs each request through Serilog.</summary>
    public static IApplicationBuilder UseFrameworkLogging(this IApplicationBuilder app, IConfiguration configuration, IHttpContextAccessor contextAccessor) =>
        app.UseSerilogRequestLogging();
}
