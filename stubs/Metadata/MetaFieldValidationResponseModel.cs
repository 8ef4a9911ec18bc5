// Stand-in for the maker's GALREVAN.Framework: what a metafield workbook holds.
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.Framework.Models.Metadata;

public class MetaFieldValidationResponseModel
{
    /// <summary>The valid rows.</summary>
    public List<MetaField> MetaFields { get; set; } = new();

    /// <summary>One line for each error of the other rows.</summary>
    public List<string> Errors { get; set; } = new();
}
