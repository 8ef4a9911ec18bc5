/*
 * Accepts an uploaded metaclass CSV and stores it under wwwroot/imports/<appId> as
 * import_metaclasses<yyyyMMdd>.csv. It then enqueues a Hangfire job that imports from that stored
 * path, and the response carries the job id.
 */
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Metadata.ExportBusiness;
using GALREVAN.Metadata.Models;

namespace GALREVAN.Metadata.ExportApis.Controllers;

[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/metaclass/import")]
[Route("api/v{api-version:apiVersion}/metaclass/import")]
[ApiController]
public class MetaClassImportController : JobApiControllerBase
{
    private readonly IMetaClassImportExportService _metaClassImportExportService;

    public MetaClassImportController(IHttpRequestHelper httpRequestHelper,
        ILogger<MetaClassImportController> logger,
        IHostEnvironment hostEnvironment,
        IMetaClassImportExportService metaClassImportExportService) : base(httpRequestHelper, hostEnvironment, logger)
    {
        _metaClassImportExportService = metaClassImportExportService;
    }

    [HttpPost("as-csv")]
    [ProducesResponseType(typeof(ResponseObject<MetaClassCsvImportExportResponse>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ImportCsvAsync([FromForm] FileRequestModel model)
    {
        // Force is true, so the existing-file shortcut in ExecuteJobFunction is skipped and an
        // upload proceeds unless a job of this name is running. A second upload on the same day
        // replaces the first, because File.Create truncates an existing file.
        var jobFileInfo = new JobFileInfo(true, "ImportCsvMetaClasses", "imports", $"import_metaclasses", ".csv");
        return await ExecuteJobFunction(jobFileInfo, async (_, applicationId, jobFileInfo) =>
            {
                var file = model.File;
                // The upload is saved under today's name, not the client's, so no file of its
                // choosing is served from the web root.
                var filePath = Path.Combine(jobFileInfo.RootPath, jobFileInfo.FileName);
                using (FileStream fs = System.IO.File.Create(filePath))
                {
                    // The copy finishes and the stream is closed before the job is enqueued, so
                    // the worker never reads a partly written file.
                    file.CopyTo(fs);
                }

                var jobId = BackgroundJob.Enqueue(
                    () => _metaClassImportExportService.ImportCsvMetaClasses(applicationId, filePath));

                return await Task.FromResult(jobId);
            }
        );
    }
}
