/*
 * Exposes two GET endpoints that load metadata classes through the injected service, map them to
 * response models and return them as XML text with status 200. The list endpoint builds a query
 * from a JSON filter plus the paging, sort and id query parameters. The single endpoint looks up
 * one id and throws NotFoundException when nothing is found. Both run inside the base class's
 * ExecuteFunction, which passes in the user and an optional application id.
 */
#nullable disable

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils.Authentication;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Exceptions;
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Metadata.Business;
using GALREVAN.Metadata.Entities;
using GALREVAN.Metadata.Models;
using System.Xml.Serialization;

namespace GALREVAN.Metadata.ExportApis;
[ApiVersion("1.0")]
[Route("v{api-version:apiVersion}/metaclass/export")]
[ApiController]
public class MetaClassExportController : ApiControllerBase
{
    private readonly IMetaClassService _metaClassService;
    public MetaClassExportController(IMetaClassService metaClassService, ILogger<MetaClassExportController> logger) : base(logger)
    {
        _metaClassService = metaClassService;
    }
    [HttpGet("as-xml")]
    [ProducesResponseType(typeof(ResponsePagination<MetaClassResponseModel>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportAsync(
                                                    [FromQuery] List<Guid> listId,
                                                    [FromQuery] int page = 1,
                                                    [FromQuery] int size = 20,
                                                    [FromQuery] string sort = "",
                                                    [FromQuery] string filter = "{ }")
    {
        return await ExecuteFunction(async (user, applicationId) => 
            {

                // The default filter "{ }" gives an empty query model; a filter of "null"
                // deserializes to null, so a fresh model is used instead.
                var condition = JsonConvert.DeserializeObject<MetaClassQueryModel>(filter) ?? new MetaClassQueryModel();
                // Query-string values overwrite whatever the filter JSON set, so a filter of
                // {"PageSize":50} with size=20 still asks for 20 items.
                condition.Sort = sort;
                condition.PageSize = size;
                condition.CurrentPage = page;
                condition.ListId = listId;
                // When ExecuteFunction passes a null application id, the user's own application id
                // is used.
                var model = await _metaClassService.GetAllAsync(applicationId ?? user.ApplicationId, condition);
                var lstResult = AutoMapperUtils.AutoMap<MetaClass, MetaClassResponseModel>(model);
                using (var writer = new StringWriter())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<MetaClassResponseModel>));
                    // Only the Content list is serialized, so any paging data on the mapped result
                    // is absent from the XML.
                    serializer.Serialize(writer, lstResult.Content);
                    return new ContentResult
                    {
                        ContentType = "application/xml",
                        Content = writer.ToString(),
                        StatusCode = StatusCodes.Status200OK
                    };
                }
            });
    }
    [HttpGet("{id}/as-xml")]
    [ProducesResponseType(typeof(ResponseObject<MetaClassResponseModel>), StatusCodes.Status200OK)]
    public async Task<IActionResult> ExportByIdAsync(Guid id)
    {
        return await ExecuteFunction(async (user, applicationId) =>
        {
            var appId = applicationId ?? user.ApplicationId;
            var metaClass = await _metaClassService.FindAsync(appId, id);
            if (metaClass == null)
                throw new NotFoundException();

            var result = AutoMapperUtils.AutoMap<MetaClass, MetaClassResponseModel>(metaClass);
            using (var writer = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MetaClassResponseModel));
                serializer.Serialize(writer, result);
                // The XML string is read from the writer before the using block disposes it.
                return new ContentResult
                {
                    ContentType = "application/xml",
                    Content = writer.ToString(),
                    StatusCode = StatusCodes.Status200OK
                };
            }
        });
    }
}
