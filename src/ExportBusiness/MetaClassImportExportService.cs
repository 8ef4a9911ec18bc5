/*
 * Writes metaclasses to CSV files and reads them back into the database, using MetaClassService
 * for each lookup so that every read stays within one application. An export takes either one
 * class by id or the page that GetAllAsync selects, maps each class to MetaClassResponseModel and
 * writes it to rootPath/fileName, replacing any file already there. An import reads every row
 * before touching the database, adds or updates one tracked class per row, and then saves
 * everything in a single SaveChangesAsync.
 */
using CsvHelper;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Exceptions;
using GALREVAN.Metadata.Business;
using GALREVAN.Metadata.Entities;
using GALREVAN.Metadata.Models;

namespace GALREVAN.Metadata.ExportBusiness;

public interface IMetaClassImportExportService
{
    Task ExportCsvMetaClass(Guid applicationId, Guid id, string rootPath, string fileName);

    Task ExportCsvMetaClasses(Guid applicationId, MetaClassQueryModel query, string rootPath, string fileName);

    Task ImportCsvMetaClasses(Guid applicationId, string filePath);
}

/// <summary>The CSV files of metaclasses; their rows are MetaClassResponseModel.</summary>
public class MetaClassImportExportService : IMetaClassImportExportService
{
    private readonly MetadataDbContext _context;
    private readonly IMetaClassService _metaClassService;

    public MetaClassImportExportService(MetadataDbContext context, IMetaClassService metaClassService)
    {
        _context = context;
        _metaClassService = metaClassService;
    }

    public async Task ExportCsvMetaClass(Guid applicationId, Guid id, string rootPath, string fileName)
    {
        // An unknown id, or an id of another application, throws NotFoundException before any file
        // is created.
        var metaClass = await _metaClassService.FindAsync(applicationId, id) ?? throw new NotFoundException();
        WriteCsv(Path.Combine(rootPath, fileName), new List<MetaClass> { metaClass });
    }

    public async Task ExportCsvMetaClasses(Guid applicationId, MetaClassQueryModel query, string rootPath, string fileName)
    {
        var result = await _metaClassService.GetAllAsync(applicationId, query);
        // Only the selected page is written, not every match, because the query's PageSize and
        // CurrentPage still apply.
        WriteCsv(Path.Combine(rootPath, fileName), result.Content);
    }

    /// <summary>A row whose Id is one of the application's classes updates it; any other row adds a class with a new id.</summary>
    public async Task ImportCsvMetaClasses(Guid applicationId, string filePath)
    {
        using var csv = CsvReader.Create(File.OpenRead(filePath), null, false);

        foreach (var row in csv.GetRecords<MetaClassResponseModel>().ToList())
        {
            // A row with no Id gives Guid.Empty, which finds nothing, so the row becomes a new
            // class with a fresh id. An id that is unknown or belongs to another application is
            // handled the same way, so imported ids are never given to new classes.
            var metaClass = await _metaClassService.FindAsync(applicationId, row.Id.GetValueOrDefault());
            if (metaClass == null)
            {
                metaClass = new MetaClass { Id = Guid.NewGuid(), ApplicationId = applicationId };
                // FindAsync queries the database, not the added entities. Two rows with the same
                // unknown Id therefore add two classes, while two rows with the same known Id
                // update one tracked class, and the later row wins.
                _context.MetaClasses.Add(metaClass);
            }

            metaClass.Code = row.Code;
            metaClass.Name = row.Name;
            metaClass.Description = row.Description;
        }

        // Nothing is stored until every row has been applied, and all changes are saved at once.
        await _context.SaveChangesAsync();
    }

    private static void WriteCsv(string filePath, List<MetaClass> metaClasses)
    {
        using var csv = CsvWriter.Create(File.Create(filePath), null, false);
        // AutoMap copies the properties with matching names, so the header row is that of
        // MetaClassResponseModel.
        csv.WriteRecords(metaClasses.Select(x => x.AutoMap<MetaClass, MetaClassResponseModel>()));
    }
}
