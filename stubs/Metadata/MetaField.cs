// Stand-in for the maker's GALREVAN.Framework: a field of a metaclass.
namespace GALREVAN.Framework.Entities.Metadata;

public class MetaField
{
    public Guid Id { get; set; }

    public Guid MetaClassId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string DataType { get; set; } = string.Empty;

    public bool IsRequired { get; set; }
}
