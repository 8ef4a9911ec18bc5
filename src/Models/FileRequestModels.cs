/*
 * Upload forms that bind a posted file, one of them with a Force flag as well.
 */
using Microsoft.AspNetCore.Http;

namespace GALREVAN.Metadata.Models;

public class FileRequestModel
{
    public IFormFile File { get; set; } = null!;
}

public class MetaFieldIExportRequestModel
{
    public IFormFile File { get; set; } = null!;

    public bool Force { get; set; }
}
