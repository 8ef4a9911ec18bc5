/*
 * Integration tests of the metaclass export and import routes, run against the host that
 * ApiFixture shares across tests. Each test instance has its own random application id, which its
 * client sends as the x-application-id header, and it seeds classes under that id. Tests sharing
 * the database therefore see only their own rows. XML exports are checked through their Code
 * elements, and CSV files are fetched through the link that a finished file job returns.
 */
using System.Net;
using GALREVAN.Metadata.Entities;

namespace GALREVAN.Metadata.ExportApis.Tests;

[Collection("api")]
public class MetaClassTests
{
    private readonly ApiFixture _api;
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets a fresh application id.
    /// </summary>
    private readonly Guid _applicationId = Guid.NewGuid();
    private readonly HttpClient _client;

    public MetaClassTests(ApiFixture api)
    {
        _api = api;
        _client = api.CreateClient(_applicationId);
    }

    private MetaClass NewClass(string code, string name) =>
        new MetaClass { Id = Guid.NewGuid(), ApplicationId = _applicationId, Code = code, Name = name };

    /// <summary>
    /// Returns the codes in document order, which is the order of the export.
    /// </summary>
    private static string[] Codes(string xml) =>
        System.Xml.Linq.XElement.Parse(xml).Descendants("Code").Select(x => x.Value).ToArray();

    [Fact]
    public async Task ExportAsXml_FiltersSortsPagesAndPicksIds()
    {
        var (a, b, c) = (NewClass("A", "Alpha"), NewClass("B", "Beta"), NewClass("C", "Alpine"));
        // The fourth class belongs to another application, yet its Name matches "Alp", so it must
        // never appear in these exports.
        await _api.SeedAsync(a, b, c, new MetaClass { Id = Guid.NewGuid(), ApplicationId = Guid.NewGuid(), Code = "A2", Name = "Alpha" });

        // With no sort given, the order is Code ascending.
        Assert.Equal(new[] { "A", "B", "C" }, Codes(await _client.GetStringAsync("v1/metaclass/export/as-xml")));
        // "Alp" matches the Names Alpha and Alpine but not Beta, and -Code puts C before A.
        Assert.Equal(new[] { "C", "A" }, Codes(await _client.GetStringAsync("v1/metaclass/export/as-xml?sort=-Code&filter={\"FullTextSearch\":\"Alp\"}")));
        // Sorted by Name the order is A (Alpha), C (Alpine), B (Beta). Page 2 of size 1 skips one
        // row and leaves C. The route is also reached with the api/ prefix.
        Assert.Equal(new[] { "C" }, Codes(await _client.GetStringAsync("api/v1/metaclass/export/as-xml?sort=Name&page=2&size=1")));
        // The ids are listed as C then A, but the result keeps the default Code order.
        Assert.Equal(new[] { "A", "C" }, Codes(await _client.GetStringAsync($"v1/metaclass/export/as-xml?listId={c.Id}&listId={a.Id}")));

        // A sort name that is not a property of MetaClass is answered with 400.
        var unknownSort = await _client.GetAsync("v1/metaclass/export/as-xml?sort=Unknown");
        Assert.Equal(HttpStatusCode.BadRequest, unknownSort.StatusCode);
    }

    [Fact]
    public async Task ExportByIdAsXml_AnswersTheClassOr404()
    {
        var metaClass = NewClass("ORD", "Order");
        await _api.SeedAsync(metaClass);

        var xml = System.Xml.Linq.XElement.Parse(await _client.GetStringAsync($"v1/metaclass/export/{metaClass.Id}/as-xml"));
        Assert.Equal(metaClass.Id.ToString(), xml.Element("Id")!.Value);
        Assert.Equal("Order", xml.Element("Name")!.Value);

        var otherApplication = _api.CreateClient(Guid.NewGuid());
        // The same id requested with another application's header gives 404, because lookups
        // filter by application.
        Assert.Equal(HttpStatusCode.NotFound, (await otherApplication.GetAsync($"v1/metaclass/export/{metaClass.Id}/as-xml")).StatusCode);
    }

    [Fact]
    public async Task ExportCsvById_WritesTheClassAndLinksTheFile()
    {
        // The comma in the Name checks that the CSV field is quoted.
        var metaClass = NewClass("ORD", "Order, with comma");
        await _api.SeedAsync(metaClass, NewClass("CUST", "Customer"));

        var link = await ApiFixture.RunFileJobAsync(force => _client.GetAsync($"v1/metaclass/export/{metaClass.Id}/as-csv?force={force}"));

        // The file name joins the class id with today's date in yyyyMMdd form.
        Assert.EndsWith($"/exports/{_applicationId}/metaclass_{metaClass.Id}_{DateTime.Now:yyyyMMdd}.csv", link);
        var csv = await _client.GetStringAsync(link);
        // The null Description is written as an empty last field, and lines end in CRLF. Only the
        // requested class appears, not CUST.
        Assert.Equal($"Id,Code,Name,Description\r\n{metaClass.Id},ORD,\"Order, with comma\",\r\n", csv);
    }

    [Fact]
    public async Task ExportCsv_WritesTheSelectedPage()
    {
        await _api.SeedAsync(NewClass("A", "Alpha"), NewClass("B", "Beta"), NewClass("C", "Gamma"));

        // With -Code and pageSize=2, the file holds only the first page, C and B, and leaves out
        // A.
        var link = await ApiFixture.RunFileJobAsync(force => _client.GetAsync($"api/v1/metaclass/export/as-csv?force={force}&sort=-Code&pageSize=2"));

        var lines = (await _client.GetStringAsync(link)).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        // Skip(1) drops the header, and field 1 of each line is Code.
        Assert.Equal(new[] { "C", "B" }, lines.Skip(1).Select(x => x.Split(',')[1]));
    }

    [Fact]
    public async Task ImportCsv_AddsNewRowsAndUpdatesKnownIds()
    {
        var existing = NewClass("ORD", "Order");
        await _api.SeedAsync(existing);
        // The three rows are a known id, updated in place, an empty Id, and an id the database
        // does not know; the last two become new classes.
        var csv = $"Id,Code,Name,Description\n{existing.Id},ORD,Purchase order,Changed\n,CUST,Customer,\n{Guid.NewGuid()},INV,Invoice,\n";
        var form = new MultipartFormDataContent { { new StringContent(csv), "File", "classes.csv" } };

        var queued = await ApiFixture.ReadJobAsync(await _client.PostAsync("v1/metaclass/import/as-csv", form));
        await ApiFixture.WaitForJobAsync(queued);
        // The uploaded file is not served under imports/.
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"imports/{_applicationId}/classes.csv")).StatusCode);

        var xml = System.Xml.Linq.XElement.Parse(await _client.GetStringAsync("v1/metaclass/export/as-xml"));
        var rows = xml.Elements().ToDictionary(x => x.Element("Code")!.Value);
        // The dictionary keys follow the export's default Code order, so this also checks that
        // exactly three classes exist.
        Assert.Equal(new[] { "CUST", "INV", "ORD" }, rows.Keys);
        // The updated class keeps its original id.
        Assert.Equal(existing.Id.ToString(), rows["ORD"].Element("Id")!.Value);
        Assert.Equal("Purchase order", rows["ORD"].Element("Name")!.Value);
        Assert.Equal("Changed", rows["ORD"].Element("Description")!.Value);
    }
}
