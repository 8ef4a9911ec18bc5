using Microsoft.AspNetCore.Http;

namespace GALREVAN.Metadata.ExportBusiness.Helper;

public static class ExportExcelHelper
{
    /// <summary>The packaged template, copied beside the application.</summary>
    public static string GetTemplateFilePath() =>
        Path.Combine(AppContext.BaseDirectory, "Templates", "MetaFieldTemplateFile.xlsx");

    /// <summary>Copies the template beside the target file and returns the copy's path.</summary>
    public static string CreateFileVirtual(string rootPath, string fileName)
    {
        var path = Path.Combine(rootPath, $"virtual_{fileName}");
        File.Copy(GetTemplateFilePath(), path, true);
        return path;
    }

    /// <summary>rootPath with the upload's own file name, as .xlsx, so no other type is served.</summary>
    public static string GetPathByFile(string rootPath, IFormFile file) =>
        Path.Combine(rootPath, Path.ChangeExtension(Path.GetFileName(file.FileName), ".xlsx"));
}
