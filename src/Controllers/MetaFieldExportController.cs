/*
 * Serves metafield spreadsheet and JSON work over HTTP: exporting a class's metafields to an Excel
 * or JSON file, handing out the template workbook, validating an uploaded workbook, and reading
 * metafields from uploaded Excel or JSON files. Slow work is queued as a Hangfire background job
 * through the injected export service, and the lambda hands the job id back to the base class
 * wrapper. Template copying, extraction and JSON reading run inside the request. Each action
 * passes its body to an ExecuteFunction or ExecuteJobFunction wrapper, which supplies the user and
 * the application id.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Hangfire;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Framework.Models.Metadata;
using GALREVAN.Metadata.ExportBusiness;
using GALREVAN.Metadata.ExportBusiness.Helper;
using GALREVAN.Metadata.Models;

namespace GALREVAN.Metadata.ExportApis.Controllers;

/// <summary>
/// The two routes map the same actions, so each endpoint answers both under v{version}/ and under
/// api/v{version}/.
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/")]
[Route("api/v{api-version:apiVersion}/")]
public class MetaFieldExportController : JobApiControllerBase
{
    /// <summary>
    /// The Enqueue lambdas call this service, and Hangfire stores the method with its argument
    /// values, so that work runs after the response has been sent.
    /// </summary>
    private readonly IMetaFieldExportService _metaFieldExportService;
    /// <summary>
    /// Only ExportTemplate uses this, to find the content root that holds the public template
    /// folder.
    /// </summary>
    private readonly IHostEnvironment _hostEnvironment;

    public MetaFieldExportController
    (
        IHttpRequestHelper httpRequestHelper,
        ILogger<MetaFieldExportController> logger,
        IHostEnvironment hostEnvironment,
        IMetaFieldExportService metaFieldExport

    ) : base(httpRequestHelper, hostEnvironment, logger)
    {
        _metaFieldExportService = metaFieldExport;
        _hostEnvironment = hostEnvironment;
    }

    [HttpGet]
    [Route("metaclasses/{id}/metafields/export-file")]
    public async Task<IActionResult> ExportMetaField(Guid id, [FromQuery] bool force = true)
    {
        // The job is named after SaveToFile, and its file goes to the exports folder with a name
        // that starts export_metafield_{id}_ and ends .xlsx. Force comes from the query and is
        // true unless the caller sends false.
        var jobFile = new JobFileInfo(force, nameof(IMetaFieldExportService.SaveToFile), "exports", $"export_metafield_{id}_", ".xlsx");

        return await ExecuteJobFunction(jobFile, async (user, applicationId, jobFileInfo) =>
         {
             // Two paths are built for one file name: the helper's virtual path and the disk path
             // under RootPath. SaveToFile receives both.
             var pathVirtualFile = ExportExcelHelper.CreateFileVirtual(jobFileInfo.RootPath, jobFileInfo.FileName);
             var filePath = Path.Combine(jobFileInfo.RootPath, jobFileInfo.FileName);

             // The application id, the class id and both paths are captured as plain values for
             // the queued SaveToFile call.
             var job = BackgroundJob.Enqueue(() => _metaFieldExportService.SaveToFile(applicationId, id, pathVirtualFile, filePath));

             return await Task.FromResult(job);
         });
    }

    [HttpGet]
    [Route("metafields/template-file")]
    public async Task<IActionResult> ExportTemplate()
    {
        return await ExecuteFunction(async (user, applicationId) =>
        {
            // The link built below points at this same file below the site root. The folder is
            // created the first time it is missing.
            var rootPath = Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", "template");

            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            rootPath = Path.Combine(rootPath, "MetaFieldTemplateFile.xlsx");

            // This is the packaged source that each call copies from.
            var pathTemplateFile = ExportExcelHelper.GetTemplateFilePath();

            // Any earlier copy is deleted first; each call refreshes the public template from the
            // packaged one. The copy goes to a file of this request's own and is then moved into
            // place, so requests at the same time never write one file together.
            if (System.IO.File.Exists(rootPath))
            {
                System.IO.File.Delete(rootPath);
            }
            var copyPath = $"{rootPath}.{Guid.NewGuid():N}";
            System.IO.File.Copy(pathTemplateFile, copyPath);
            // Because overwrite is true, the move also replaces a file that another request put in
            // place after this request's delete.
            System.IO.File.Move(copyPath, rootPath, true);

            // No job runs here, so the response is already finished. It carries a link made from
            // the request's scheme and host.
            var res = JobResponse.CreateFinishResponse("Job done", string.Empty, $"{Request.Scheme}://{Request.Host}/template/MetaFieldTemplateFile.xlsx");

            return await Task.FromResult(res);
        });
    }

    [HttpPost]
    [Route("metafields/validate-file")]
    public async Task<IActionResult> GetFileValidate([FromForm] MetaFieldIExportRequestModel model)
    {
        // Force is always true for validation: each upload is validated anew, never answered with
        // the file validated from an earlier upload today.
        var jobFile = new JobFileInfo(true, nameof(IMetaFieldExportService.GetValidatedFile), "validate-file", "validate_metafield_", ".xlsx");

        return await ExecuteJobFunction(jobFile, async (user, applicationId, jobFileInfo) =>
        {
            // The upload is written to disk because the queued job can only receive a path, not
            // the request's form file.
            var pathUploadFile = ExportExcelHelper.GetPathByFile(jobFile.RootPath, model.File);

            using (var stream = System.IO.File.Create(pathUploadFile))
            {
                // The stream is disposed before the job is enqueued so the file is flushed and
                // released, also when CopyToAsync throws.
                await model.File.CopyToAsync(stream);
            }

            // The result name is taken from jobFile, the object built above this lambda.
            var filePath = Path.Combine(jobFile.RootPath, jobFile.FileName);

            // The job reads the saved upload and writes its validated workbook to filePath.
            var job = BackgroundJob.Enqueue(() => _metaFieldExportService.GetValidatedFile(pathUploadFile, filePath));

            return await Task.FromResult(job);
        });
    }

    [HttpPost]
    [Route("metafields/extract-from-file")]
    [ProducesResponseType(typeof(ResponseObject<MetaFieldValidationResponseModel>), (int)HttpStatusCode.OK)]
    public async Task<IActionResult> GetListByFile([FromForm] MetaFieldIExportRequestModel model)
    {
        return await ExecuteFunction(async (user, applicationId) =>
        {
            // The uploaded form file goes straight to the service within the request, so nothing
            // is saved to disk first.
            return await _metaFieldExportService.ExtractMetaFields(model.File);
        });
    }

    [HttpPost]
    [Route("metaclasses/{id}/metafields/export-json")]
    [ProducesResponseType(typeof(ResponseObject<JobResponse>), (int)HttpStatusCode.OK)]
    public async Task<IActionResult> ExportLayoutJson(Guid id, [FromQuery] bool force = true)
    {
        return await ExecuteFunction(async (user, applicationId) =>
        {
            // If the request names no application, the user's own application is used.
            var appId = applicationId ?? user.ApplicationId;
            // The name carries the class and the day, e.g. metafields_{id}_20240105.json, so
            // exports of one class on the same day share a name.
            var dtNow = DateTime.Now.ToString("yyyyMMdd");
            var fileName = $"metafields_{id}_{dtNow}.json";

            // The job writes its output to the FilePath of this response, and force is passed on
            // with the file name.
            var res = BuildJobResponseExport(appId, nameof(IMetaFieldExportService.ExportJsonMetaFields), fileName, force);

            var job = BackgroundJob.Enqueue(() => _metaFieldExportService.ExportJsonMetaFields(appId, id, res.FilePath, fileName));

            // The job id and message are set on the same response object that is returned.
            res.JobId = job;
            res.Message = "Process queued.";
            return res;
        });
    }

    [HttpPost]
    [Route("read-json")]
    [ProducesResponseType(typeof(ResponseList<GALREVAN.Framework.Entities.Metadata.MetaField>), (int)HttpStatusCode.OK)]
    public async Task<IActionResult> LayoutJson([FromForm] FileRequestModel model)
    {
        return await ExecuteFunction(async (user, applicationId) =>
        {
            // As in the export, a missing application id falls back to the user's.
            var appId = applicationId ?? user.ApplicationId;

            // ReadJsonMetaFields takes a path, so the upload is saved first under the "read"
            // argument.
            var filePath = SaveFileToDirectory(appId, model.File, "read");

            return await _metaFieldExportService.ReadJsonMetaFields(filePath);
        });
    }
}
