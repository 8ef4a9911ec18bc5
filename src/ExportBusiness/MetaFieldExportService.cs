/*
 * Moves the metafields of one class between the database, Excel workbooks and JSON files. For
 * export, GetMetaFieldsAsync first checks through MetaClassService that the class belongs to the
 * application. SaveToFile then fills an existing working workbook, such as the template copy that
 * ExportExcelHelper.CreateFileVirtual makes, and ExportJsonMetaFields serializes the fields. For
 * import, ReadRows parses and checks the rows of the first sheet; ExtractMetaFields keeps only the
 * valid fields, and GetValidatedFile writes each row's errors back into the workbook.
 * ReadJsonMetaFields only parses a file and neither checks nor stores the fields.
 */
using ClosedXML.Excel;
using GALREVAN.Framework.Common.Exceptions;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Models.Metadata;
using GALREVAN.Metadata.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace GALREVAN.Metadata.ExportBusiness;

/// <summary>The workbooks (columns Code, Name, DataType, IsRequired) and JSON files of metafields.</summary>
public interface IMetaFieldExportService
{
    Task SaveToFile(Guid applicationId, Guid metaClassId, string pathVirtualFile, string filePath);

    Task GetValidatedFile(string pathUploadFile, string filePath);

    Task<MetaFieldValidationResponseModel> ExtractMetaFields(IFormFile file);

    Task ExportJsonMetaFields(Guid applicationId, Guid metaClassId, string rootPath, string fileName);

    Task<List<MetaField>> ReadJsonMetaFields(string filePath);
}

public class MetaFieldExportService : IMetaFieldExportService
{
    /// <summary>
    /// Column E, right after IsRequired in D.
    /// </summary>
    private const int ErrorColumn = 5;
    private readonly MetadataDbContext _context;
    private readonly IMetaClassService _metaClassService;

    public MetaFieldExportService(MetadataDbContext context, IMetaClassService metaClassService)
    {
        _context = context;
        _metaClassService = metaClassService;
    }

    /// <summary>Fills the working copy of the template with the class's fields and saves it as filePath.</summary>
    public async Task SaveToFile(Guid applicationId, Guid metaClassId, string pathVirtualFile, string filePath)
    {
        var metaFields = await GetMetaFieldsAsync(applicationId, metaClassId);

        using (var workbook = new XLWorkbook(pathVirtualFile))
        {
            // InsertData starts at A2, under the template's header row, and writes one field per
            // row with Code, Name, DataType and IsRequired in columns A to D.
            workbook.Worksheet(1).Cell(2, 1).InsertData(metaFields.Select(x => new { x.Code, x.Name, x.DataType, x.IsRequired }));
            workbook.SaveAs(filePath);
        }

        // The working copy is deleted only after the workbook has been disposed and saved. If
        // opening or saving throws, the copy stays in place.
        File.Delete(pathVirtualFile);
    }

    /// <summary>Saves the upload as filePath with each row's errors in the column after IsRequired.</summary>
    public Task GetValidatedFile(string pathUploadFile, string filePath)
    {
        using var workbook = new XLWorkbook(pathUploadFile);
        // E1 gets the header, and the rows' errors go in E2 and below.
        workbook.Worksheet(1).Cell(1, ErrorColumn).Value = "Errors";

        // Every data row gets a value, which is an empty string when the row has no errors, so
        // anything column E held before is overwritten.
        foreach (var (row, _, errors) in ReadRows(workbook))
        {
            row.Cell(ErrorColumn).Value = string.Join("; ", errors);
        }

        workbook.SaveAs(filePath);
        // All the work is done synchronously before this completed Task is returned.
        return Task.CompletedTask;
    }

    /// <summary>The valid rows as fields, and the errors of the others.</summary>
    public Task<MetaFieldValidationResponseModel> ExtractMetaFields(IFormFile file)
    {
        using var stream = file.OpenReadStream();
        using var workbook = new XLWorkbook(stream);
        var result = new MetaFieldValidationResponseModel();

        foreach (var (row, metaField, errors) in ReadRows(workbook))
        {
            // A row with any error is left out of MetaFields.
            if (errors.Count == 0)
            {
                result.MetaFields.Add(metaField);
            }

            // Each error is prefixed with its sheet row number, where the header is row 1; for
            // example, "Row 3: Name is required."
            result.Errors.AddRange(errors.Select(error => $"Row {row.RowNumber()}: {error}"));
        }

        return Task.FromResult(result);
    }

    public async Task ExportJsonMetaFields(Guid applicationId, Guid metaClassId, string rootPath, string fileName)
    {
        var metaFields = await GetMetaFieldsAsync(applicationId, metaClassId);
        await File.WriteAllTextAsync(Path.Combine(rootPath, fileName), JsonConvert.SerializeObject(metaFields, Formatting.Indented));
    }

    /// <summary>
    /// A file that holds JSON null gives an empty list instead of null.
    /// </summary>
    public async Task<List<MetaField>> ReadJsonMetaFields(string filePath) =>
        JsonConvert.DeserializeObject<List<MetaField>>(await File.ReadAllTextAsync(filePath)) ?? new List<MetaField>();

    /// <summary>The fields of the application's class, by Code.</summary>
    private async Task<List<MetaField>> GetMetaFieldsAsync(Guid applicationId, Guid metaClassId)
    {
        // This lookup only checks ownership, because MetaFields are filtered by MetaClassId alone;
        // without it, a class id of another application would return that application's fields.
        _ = await _metaClassService.FindAsync(applicationId, metaClassId) ?? throw new NotFoundException();
        return await _context.MetaFields.Where(x => x.MetaClassId == metaClassId).OrderBy(x => x.Code).ToListAsync();
    }

    /// <summary>
    /// The rows under the header of the first sheet, each with its field and its errors: Code,
    /// Name and DataType must be filled, and a Code may stand in one row of the file only.
    /// </summary>
    private static List<(IXLRow Row, MetaField MetaField, List<string> Errors)> ReadRows(XLWorkbook workbook)
    {
        // RowsUsed leaves out blank rows, and Skip(1) drops the first used row as the header.
        // Cells are trimmed, so a whitespace-only cell counts as empty. IsRequired is true only
        // when column D parses as true (for example "True" or "true"); any other text, including
        // blank, gives false and no error.
        var rows = workbook.Worksheet(1).RowsUsed().Skip(1).Select(row => (Row: row, MetaField: new MetaField
        {
            Code = row.Cell(1).GetString().Trim(),
            Name = row.Cell(2).GetString().Trim(),
            DataType = row.Cell(3).GetString().Trim(),
            IsRequired = bool.TryParse(row.Cell(4).GetString(), out var isRequired) && isRequired
        }, Errors: new List<string>())).ToList();
        // Codes are compared after trimming and with case sensitivity, so " AB" and "AB" repeat
        // while "ab" and "AB" do not. Every row of a repeated code gets the error, the first row
        // included.
        var repeatedCodes = rows.GroupBy(x => x.MetaField.Code).Where(x => x.Count() > 1).Select(x => x.Key).ToHashSet();

        foreach (var (_, metaField, errors) in rows)
        {
            if (metaField.Code == string.Empty)
            {
                errors.Add("Code is required.");
            }

            if (metaField.Name == string.Empty)
            {
                errors.Add("Name is required.");
            }

            if (metaField.DataType == string.Empty)
            {
                errors.Add("DataType is required.");
            }

            // Empty codes are grouped as well, so they are skipped here; they already carry the
            // required error.
            if (metaField.Code != string.Empty && repeatedCodes.Contains(metaField.Code))
            {
                errors.Add($"Code {metaField.Code} is repeated in the file.");
            }
        }

        // The errors lists inside the tuples were filled in place, so these are the same tuples
        // with their errors added.
        return rows;
    }
}
