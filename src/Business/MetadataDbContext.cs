/*
 * EF Core context for the metaclass and metafield tables. Because its constructor calls
 * EnsureCreated, every new instance checks the database first, and the schema is created without
 * migrations.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Metadata.Business;

public class MetadataDbContext : DbContext
{
    /// <summary>Creates the tables when the database has none yet.</summary>
    public MetadataDbContext(DbContextOptions<MetadataDbContext> options) : base(options)
    {
        Database.EnsureCreated();
    }

    public DbSet<MetaClass> MetaClasses => Set<MetaClass>();

    public DbSet<MetaField> MetaFields => Set<MetaField>();
}
