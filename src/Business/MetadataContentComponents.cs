/*
 * Registers the metadata context on SQLite, using the "Metadata" connection string, and the three
 * metaclass and metafield services as scoped. As a result, the services resolved within one scope
 * share one context instance.
 */
using GALREVAN.Metadata.ExportBusiness;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Metadata.Business;

public static class MetadataContentComponents
{
    /// <summary>Registers the SQLite context and the services of the business layers.</summary>
    public static IServiceCollection RegisterMetadataContentComponents(this IServiceCollection services, IConfiguration configuration) =>
        services.AddDbContext<MetadataDbContext>(options => options.UseSqlite(configuration.GetConnectionString("Metadata")))
            .AddScoped<IMetaClassService, MetaClassService>()
            .AddScoped<IMetaClassImportExportService, MetaClassImportExportService>()
            .AddScoped<IMetaFieldExportService, MetaFieldExportService>();
}
