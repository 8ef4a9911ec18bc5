using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Models.Metadata;
using Microsoft.AspNetCore.Http;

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
