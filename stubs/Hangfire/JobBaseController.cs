// Stand-in for the maker's GALREVAN.Framework: the base of the controllers that run functions and
// file jobs for the request's application.
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GALREVAN.Framework.Hangfire.Apis;

public abstract class JobBaseController : ControllerBase
{
    private readonly IHostEnvironment _hostEnvironment;
    private readonly IHttpRequestHelper _httpRequestHelper;
    private readonly ILogger _logger;

    protected JobBaseController(IHostEnvironment hostEnvironment, IHttpRequestHelper httpRequestHelper, ILogger logger)
    {
        _hostEnvironment = hostEnvironment;
        _httpRequestHelper = httpRequestHelper;
        _logger = logger;
    }

    /// <summary>
    /// Runs func with the user and the request's application id: an IActionResult goes out as it
    /// is, any other result as 200 with a ResponseObject; NotFoundException answers 404 and any
    /// other exception 400 with its message.
    /// </summary>
    protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> func)
    {
        try
        {
            var result = await func(_httpRequestHelper.GetUser(), _httpRequestHelper.GetApplicationId());
            return result as IActionResult ?? Ok(new ResponseObject<T> { Data = result });
        }
        catch (NotFoundException ex)
        {
            return NotFound(new ResponseObject<T> { Message = ex.Message });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{Message}", ex.Message);
            return BadRequest(new ResponseObject<T> { Message = ex.Message });
        }
    }

    /// <summary>
    /// A queued response whose FilePath is the folder wwwroot/exports/{applicationId}, where the
    /// caller's job writes fileName; with force an earlier file of that name is deleted first.
    /// </summary>
    protected JobResponse BuildJobResponseExport(Guid applicationId, string functionName, string fileName, bool force)
    {
        var folder = CreateApplicationFolder("exports", applicationId);

        if (force)
        {
            System.IO.File.Delete(Path.Combine(folder, fileName));
        }

        _logger.LogInformation("{FunctionName} writes {FileName} to {Folder}", functionName, fileName, folder);
        var response = JobResponse.CreateQueuedResponse(string.Empty, string.Empty);
        response.FilePath = folder;
        return response;
    }

    /// <summary>
    /// Saves the upload as wwwroot/{folder}/{applicationId}/{its own file name without the extension},
    /// which static files do not serve; returns that path.
    /// </summary>
    protected string SaveFileToDirectory(Guid applicationId, IFormFile file, string folder)
    {
        var path = Path.Combine(CreateApplicationFolder(folder, applicationId), Path.GetFileNameWithoutExtension(file.FileName));
        using var stream = System.IO.File.Create(path);
        file.CopyTo(stream);
        return path;
    }

    /// <summary>The folder wwwroot/{folder}/{applicationId}, made if missing.</summary>
    private string CreateApplicationFolder(string folder, Guid applicationId)
    {
        var directory = Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", folder, applicationId.ToString());
        Directory.CreateDirectory(directory);
        return directory;
    }
}
