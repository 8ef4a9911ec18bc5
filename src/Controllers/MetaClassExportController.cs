/*
 * Exposes metaclass exports for the caller's application. The two XML endpoints run synchronously:
 * they query the metaclass service, map entities to response models and serialize them with
 * XmlSerializer into an application/xml body. The two CSV endpoints go through ExecuteJobFunction,
 * which fixes a dated file name under wwwroot/exports/<appId>. Their callbacks only enqueue a
 * Hangfire job on the import/export service to write the file, so the response carries a job id,
 * or a download link when today's file exists and force is false.
 */
using System.Xml.Serialization;
using Hangfire;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Exceptions;
using GALREVAN.Metadata.Business;
using GALREVAN.Metadata.Entities;
using GALREVAN.Metadata.ExportBusiness;
using GALREVAN.Metadata.Models;

namespace GALREVAN.Metadata.ExportApis.Controllers;

[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/metaclass/export")]
[Route("api/v{api-version:apiVersion}/metaclass/export")]
[ApiController]
public class MetaClassExportController : JobApiControllerBase
{
    private readonly IMetaClassService _metaClassService;
    private readonly IMetaClassImportExportService _metaClassImportExportService;

    public MetaClassExportController(IHttpRequestHelper httpRequestHelper,
        ILogger<MetaClassExportController> logger,
        IHostEnvironment hostEnvironment,
        IMetaClassService metaClassService,
        IMetaClassImportExportService metaClassImportExportService) : base(httpRequestHelper, hostEnvironment, logger)
    {
        _metaClassService = metaClassService;
        _metaClassImportExportService = metaClassImportExportService;
    }

    [HttpGet("as-xml")]
    [ProducesResponseType(typeof(ResponsePagination<MetaClassResponseModel>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportAsync([FromQuery] List<Guid> listId,
        [FromQuery] int page = 1
        , [FromQuery] int size = 20
        , [FromQuery] string sort = ""
        , [FromQuery] string filter = "{ }") =>
        await ExecuteFunction(async (user, applicationId) =>
        {
            // An empty object "{ }" or the text "null" both end as a blank query model. The query
            // string's sort, paging and ids then override any same-named values in the filter
            // JSON.
            var queryModel = JsonConvert.DeserializeObject<MetaClassQueryModel>(filter) ?? new MetaClassQueryModel();
            queryModel.Sort = sort;
            queryModel.PageSize = size;
            queryModel.CurrentPage = page;
            queryModel.ListId = listId;

            // An application id given with the request wins over the one on the user.
            var result = await _metaClassService.GetAllAsync(applicationId ?? user.ApplicationId, queryModel);

            var resultModel = result.AutoMap<MetaClass, MetaClassResponseModel>();

            string text;
            using (var writer = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<MetaClassResponseModel>));
                // Only the Content list is serialized, so paging data from the service result is
                // not in the XML. By default this is page 1 with a size of 20.
                serializer.Serialize(writer, resultModel.Content);
                text = writer.ToString();
            }

            return new ContentResult() { ContentType = "application/xml", Content = text, StatusCode = StatusCodes.Status200OK };
        });

    [HttpGet("{id}/as-xml")]
    [ProducesResponseType(typeof(ResponseObject<MetaClassResponseModel>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportByIdAsync(Guid id) =>
        await ExecuteFunction(async (user, applicationId) =>
        {
            var result = await _metaClassService.FindAsync(applicationId ?? user.ApplicationId, id);

            // A missing id becomes NotFoundException rather than an empty XML document.
            if (result == null)
            {
                throw new NotFoundException();
            }

            var resultModel = result.AutoMap<MetaClass, MetaClassResponseModel>();

            string text;
            using (var writer = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MetaClassResponseModel));
                serializer.Serialize(writer, resultModel);
                text = writer.ToString();
            }

            return new ContentResult() { ContentType = "application/xml", Content = text, StatusCode = StatusCodes.Status200OK };
        });

    [HttpGet("{id}/as-csv")]
    [ProducesResponseType(typeof(ResponseObject<MetaClassCsvImportExportResponse>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportCsvByIdAsync(Guid id, [FromQuery] bool force)
    {
        // Yields metaclass_<id>_<yyyyMMdd>.csv. The function name "ExportCsvMetaClass" is the same
        // for every id, so while one metaclass export runs, requests for any other id get the
        // in-queue response.
        var jobFileInfo = new JobFileInfo(force, "ExportCsvMetaClass", "exports", $"metaclass_{id}_", ".csv");
        return await ExecuteJobFunction(jobFileInfo, async (_, applicationId, fileInfo) =>
            {
                // Hangfire stores the call with its argument values, so the worker later uses the
                // application id, path and name fixed here.
                var jobId = BackgroundJob.Enqueue(
                    () => _metaClassImportExportService.ExportCsvMetaClass(applicationId, id, fileInfo.RootPath, fileInfo.FileName));

                // Enqueue is synchronous; Task.FromResult only adapts its id to the Task<string>
                // the callback must return.
                return await Task.FromResult(jobId);
            }
        );
    }

    [HttpGet("as-csv")]
    [ProducesResponseType(typeof(ResponseObject<MetaClassCsvImportExportResponse>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportCsvAsync([FromQuery] bool force, [FromQuery] List<Guid> listId,
    [FromQuery] int currentPage = 1
        , [FromQuery] int pageSize = 20
        , [FromQuery] string sort = ""
        , [FromQuery] string filter = "{}")
    {
        // One dated file covers every filter combination. A second request on the same day with
        // force false gets the existing file back, whatever its filter or paging.
        var jobFileInfo = new JobFileInfo(force, "ExportCsvMetaClasses", "exports", $"metaclasses_", ".csv");
        return await ExecuteJobFunction(jobFileInfo, async (_, applicationId, fileInfo) =>
            {
                // The filter is parsed inside the callback, after the running-job and
                // existing-file checks, so requests that end at those checks never parse it.
                var filterObject = JsonConvert.DeserializeObject<MetaClassQueryModel>(filter) ?? new MetaClassQueryModel();

                filterObject.Sort = sort;
                filterObject.PageSize = pageSize;
                filterObject.CurrentPage = currentPage;
                filterObject.ListId = listId;

                var jobId = BackgroundJob.Enqueue(
                    () =>
                        _metaClassImportExportService.ExportCsvMetaClasses(applicationId, filterObject, fileInfo.RootPath, fileInfo.FileName));

                return await Task.FromResult(jobId);
            }
        );
    }
}
