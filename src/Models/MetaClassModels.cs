using CsvHelper;
using GALREVAN.Framework.Hangfire;

namespace GALREVAN.Metadata.Models;

public class MetaClassQueryModel
{
    /// <summary>Matches the Code or the Name.</summary>
    public string? FullTextSearch { get; set; }

    /// <summary>A property name, with "-" in front for descending; empty sorts by Code.</summary>
    public string? Sort { get; set; }

    public int PageSize { get; set; }

    /// <summary>Counts from 1.</summary>
    public int CurrentPage { get; set; }

    /// <summary>When not empty, only the classes with these ids.</summary>
    public List<Guid>? ListId { get; set; }
}

/// <summary>A metaclass as it is exported, and a row of the CSV files; an imported row may leave Id empty.</summary>
[CsvRecord]
public partial class MetaClassResponseModel
{
    public Guid? Id { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }
}

public class MetaClassCsvImportExportResponse : JobResponse
{
}
