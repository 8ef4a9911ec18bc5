// Stand-in for the maker's GALREVAN.Framework: ILogger writes through Serilog to the console.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace GALREVAN.Framework.Logging.Business;

public static class LoggingComponents
{
    /// <summary>Reads the Serilog settings of the configuration and writes to the console.</summary>
    public static IServiceCollection RegisterLoggingComponents(this IServiceCollection services, IConfiguration configuration) =>
        services.AddSerilog(new LoggerConfiguration().ReadFrom.Configuration(configuration).WriteTo.Console().CreateLogger(), dispose: true);
}
