/*
 * Integration tests for the metadata field endpoints, called through a client that the shared
 * fixture scopes to one application id. Export tests seed two classes with fields, start a
 * background job, wait for it, and then download and read the workbook or JSON it wrote. Upload
 * tests build a workbook in memory with the template's header and post it as a form file. Rows
 * read back are compared cell by cell, so order and exact messages matter.
 */
using System.Net.Http.Json;
using ClosedXML.Excel;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Framework.Models.Metadata;
using GALREVAN.Metadata.Entities;

namespace GALREVAN.Metadata.ExportApis.Tests;

[Collection("api")]
public class MetaFieldTests
{
    private readonly ApiFixture _api;
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own application id, and the file
    /// paths built from it don't collide with other tests.
    /// </summary>
    private readonly Guid _applicationId = Guid.NewGuid();
    private readonly HttpClient _client;
    /// <summary>
    /// Two classes let each export test check that only the requested class's fields appear.
    /// </summary>
    private readonly MetaClass _metaClass;
    private readonly MetaClass _otherClass;

    public MetaFieldTests(ApiFixture api)
    {
        _api = api;
        _client = api.CreateClient(_applicationId);
        _metaClass = new MetaClass { Id = Guid.NewGuid(), ApplicationId = _applicationId, Code = "CUST", Name = "Customer" };
        _otherClass = new MetaClass { Id = Guid.NewGuid(), ApplicationId = _applicationId, Code = "ORD", Name = "Order" };
    }

    /// <summary>
    /// Classes are passed before the fields that reference them; AGE leaves IsRequired at its
    /// default, which exports as FALSE.
    /// </summary>
    private Task SeedFieldsAsync() => _api.SeedAsync(_metaClass, _otherClass,
        new MetaField { Id = Guid.NewGuid(), MetaClassId = _metaClass.Id, Code = "EMAIL", Name = "E-mail", DataType = "string", IsRequired = true },
        new MetaField { Id = Guid.NewGuid(), MetaClassId = _metaClass.Id, Code = "AGE", Name = "Age", DataType = "int" },
        new MetaField { Id = Guid.NewGuid(), MetaClassId = _otherClass.Id, Code = "OTHER", Name = "Other", DataType = "int" });

    private static List<string[]> ReadRows(Stream workbookStream)
    {
        using var workbook = new XLWorkbook(workbookStream);
        // Takes columns 1 to 5 of each used row as text; the fifth is empty in templates and holds
        // the errors in validation results.
        return workbook.Worksheet(1).RowsUsed().Select(row => row.Cells(1, 5).Select(cell => cell.GetString()).ToArray()).ToList();
    }

    /// <summary>A workbook with the template's header and these rows.</summary>
    private static MultipartFormDataContent WorkbookForm(params object[][] rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("MetaFields");
        // The header becomes row 1 and each object array one row below it.
        sheet.Cell(1, 1).InsertData(new[] { new object[] { "Code", "Name", "DataType", "IsRequired" } }.Concat(rows));
        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        // The part is named "File", with a workbook file name.
        return new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "File", "fields.xlsx" } };
    }

    [Fact]
    public async Task ExportFile_FillsTheTemplateWithTheClassFields()
    {
        await SeedFieldsAsync();

        // The fixture supplies the force value for each request it makes and yields the download
        // link of the finished file.
        var link = await ApiFixture.RunFileJobAsync(force => _client.GetAsync($"v1/metaclasses/{_metaClass.Id}/metafields/export-file?force={force}"));
        // Another class's export of the same day is queued for a file of its own.
        await ApiFixture.WaitForJobAsync(await ApiFixture.ReadJobAsync(await _client.GetAsync($"v1/metaclasses/{_otherClass.Id}/metafields/export-file?force=false")));

        var rows = ReadRows(await _client.GetStreamAsync(link));
        Assert.Equal(new[] { "Code", "Name", "DataType", "IsRequired", "" }, rows[0]);
        // AGE comes before EMAIL although seeded after it, so rows are ordered by code; OTHER
        // never appears.
        Assert.Equal(new[] { "AGE", "Age", "int", "FALSE", "" }, rows[1]);
        Assert.Equal(new[] { "EMAIL", "E-mail", "string", "TRUE", "" }, rows[2]);
        Assert.Equal(3, rows.Count);
    }

    [Fact]
    public async Task TemplateFile_LinksTheTemplate()
    {
        // The template link comes back directly, with no job to wait for.
        var response = await _client.GetFromJsonAsync<ResponseObject<JobResponse>>("api/v1/metafields/template-file");

        var rows = ReadRows(await _client.GetStreamAsync(response!.Data!.FilePath));
        Assert.Equal(new[] { "Code", "Name", "DataType", "IsRequired", "" }, Assert.Single(rows));
    }

    [Fact]
    public async Task ValidateFile_WritesEachRowsErrorsOfEachUpload()
    {
        // The first row lacks a Name and shares code EMAIL with the third.
        object[][] rows = { new object[] { "EMAIL", "", "string", true }, new object[] { "AGE", "Age", "int", false }, new object[] { "EMAIL", "Mail", "string", false } };

        // A second upload of the same day is validated anew, also without Force.
        foreach (var upload in new[] { new[] { rows[1] }, rows })
        {
            // The first upload holds only the AGE row and the second all three; the result file is
            // named by date alone, so the second run's output is what gets read.
            await ApiFixture.WaitForJobAsync(await ApiFixture.ReadJobAsync(await _client.PostAsync("v1/metafields/validate-file", WorkbookForm(upload))));
        }

        var errors = ReadRows(await _client.GetStreamAsync($"validate-file/{_applicationId}/validate_metafield_{DateTime.Now:yyyyMMdd}.xlsx")).Select(row => row[4]);
        // Both EMAIL rows report the duplicate, and the first joins its two messages with "; ".
        Assert.Equal(new[] { "Errors", "Name is required.; Code EMAIL is repeated in the file.", "", "Code EMAIL is repeated in the file." }, errors);
    }

    [Fact]
    public async Task ExtractFromFile_KeepsValidRowsAndReportsTheOthers()
    {
        var form = WorkbookForm(
            new object[] { "EMAIL", "E-mail", "string", true },
            new object[] { "", "No code", "string", false },
            new object[] { "AGE", "Age", "", false },
            new object[] { "PHONE", "Phone", "string", false },
            new object[] { "PHONE", "Mobile", "string", false });

        var response = await _client.PostAsync("api/v1/metafields/extract-from-file", form);

        var result = (await response.Content.ReadFromJsonAsync<ResponseObject<MetaFieldValidationResponseModel>>())!.Data!;
        var valid = Assert.Single(result.MetaFields);
        Assert.Equal(("EMAIL", "E-mail", "string", true), (valid.Code, valid.Name, valid.DataType, valid.IsRequired));
        // Row numbers count the header as row 1, so EMAIL is Row 2; both PHONE rows are rejected,
        // not just the later one.
        Assert.Equal(new[] { "Row 3: Code is required.", "Row 4: DataType is required.", "Row 5: Code PHONE is repeated in the file.", "Row 6: Code PHONE is repeated in the file." }, result.Errors);
    }

    [Fact]
    public async Task ExportJson_WritesTheFieldsThatReadJsonReadsBack()
    {
        await SeedFieldsAsync();

        foreach (var metaClass in new[] { _metaClass, _otherClass })
        {
            await ApiFixture.WaitForJobAsync(await ApiFixture.ReadJobAsync(await _client.PostAsync($"v1/metaclasses/{metaClass.Id}/metafields/export-json", null)));
        }
        // Only the first class's file is read; its name carries the class id and the date.
        var json = await _client.GetByteArrayAsync($"exports/{_applicationId}/metafields_{_metaClass.Id}_{DateTime.Now:yyyyMMdd}.json");

        var form = new MultipartFormDataContent { { new ByteArrayContent(json), "File", "fields.json" } };
        var read = await (await _client.PostAsync("api/v1/read-json", form)).Content.ReadFromJsonAsync<ResponseList<MetaField>>();
        // Reading the JSON leaves no stored copy under the read path.
        Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _client.GetAsync($"read/{_applicationId}/fields.json")).StatusCode);
        Assert.Equal(new[] { "AGE", "EMAIL" }, read!.Data!.Select(x => x.Code));
        // Every field read back belongs to the exported class.
        Assert.All(read.Data!, x => Assert.Equal(_metaClass.Id, x.MetaClassId));
    }
}
