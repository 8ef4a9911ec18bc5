/*
 * A metaclass that belongs to one application through ApplicationId. Code and Name start as empty
 * strings, not null.
 */
namespace GALREVAN.Metadata.Entities;

public class MetaClass
{
    public Guid Id { get; set; }

    public Guid ApplicationId { get; set; }

    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }
}
