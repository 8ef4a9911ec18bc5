// Stand-in for the maker's GALREVAN.Framework: the configuration, services and middleware that
// every API of the framework starts with.
using GALREVAN.Framework.ApiUtils.Utils;
using Hangfire;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi;

namespace GALREVAN.Framework.ApiUtils;

public static class ApiConfiguration
{
    /// <summary>Adds appsettings.json and appsettings.{Environment}.json from the content root.</summary>
    public static IConfigurationBuilder CreateDefaultConfigurationBuilder(this IConfigurationBuilder builder, IHostEnvironment env) =>
        builder.SetBasePath(env.ContentRootPath)
            .AddJsonFile("appsettings.json", optional: true)
            .AddJsonFile($"appsettings.{env.EnvironmentName}.json", optional: true);

    public static IConfigurationBuilder CreateDefaultConfigurationBuilder(this IHostEnvironment env) =>
        new ConfigurationBuilder().CreateDefaultConfigurationBuilder(env);

    public static IServiceCollection RegisterCommonServiceComponents(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddControllers();
        services.AddHttpContextAccessor();
        services.AddScoped<IHttpRequestHelper, HttpRequestHelper>();
        services.AddHangfire(config => config.UseInMemoryStorage());
        services.AddHangfireServer();
        return services;
    }

    public static IServiceCollection RegisterApiVersioningComponents(this IServiceCollection services) =>
        services.AddApiVersioning(options =>
        {
            options.DefaultApiVersion = new ApiVersion(1, 0);
            options.AssumeDefaultVersionWhenUnspecified = true;
        });

    /// <summary>Adds Swagger, with the XML documentation file when it is in the application's folder.</summary>
    public static IServiceCollection RegisterSwaggerServiceComponents(this IServiceCollection services, IConfiguration configuration, string xmlFileName) =>
        services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc("v1", new OpenApiInfo { Title = AppDomain.CurrentDomain.FriendlyName, Version = "v1" });

            var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFileName);
            if (File.Exists(xmlPath))
            {
                options.IncludeXmlComments(xmlPath);
            }
        });

    public static IApplicationBuilder UseSwaggerConfig(this IApplicationBuilder app, IConfiguration configuration) =>
        app.UseSwagger().UseSwaggerUI();

    /// <summary>Serves the static files of wwwroot, then routes.</summary>
    public static IApplicationBuilder UseCommonConfig(this IApplicationBuilder app) =>
        app.UseStaticFiles().UseRouting();
}
