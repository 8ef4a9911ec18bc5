/*
 * Base for controllers that hand long file jobs to Hangfire. ExecuteJobFunction picks the
 * application id and declines while a job with the same function name is running. It then builds a
 * dated path under wwwroot, and either links to today's existing file or calls the supplied
 * function to enqueue work and returns its job id.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Utils;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Framework.Hangfire.Apis;

namespace GALREVAN.Metadata.ExportApis.Controllers;

public class JobApiControllerBase : JobBaseController
{
    private readonly IHostEnvironment _hostEnvironment;

    public JobApiControllerBase(IHttpRequestHelper httpRequestHelper, IHostEnvironment hostEnvironment, ILogger<JobApiControllerBase> logger) : base(
        hostEnvironment, httpRequestHelper, logger)
    {
        _hostEnvironment = hostEnvironment;
    }

    /// <summary>
    /// Mutates jobFileInfo by setting RootPath and extending FileName, so each call needs a fresh
    /// instance.
    /// </summary>
    protected virtual async Task<IActionResult> ExecuteJobFunction(JobFileInfo jobFileInfo, Func<RequestUser, Guid, JobFileInfo, Task<string>> func) =>
        await ExecuteFunction<JobResponse>(async (user, applicationId) =>
        {
            var appId = applicationId ?? user.ApplicationId;

            if (HangfireHelper.IsJobRunning(jobFileInfo.FunctionName))
            {
                return JobResponse.CreateInQueueResponse("Job process is already in queue.");
            }

            jobFileInfo.RootPath = Path.Combine(_hostEnvironment.ContentRootPath, "wwwroot", jobFileInfo.FolderFile, appId.ToString());
            if (!Directory.Exists(jobFileInfo.RootPath))
            {
                Directory.CreateDirectory(jobFileInfo.RootPath);
            }

            // The local date is appended directly: prefix "metaclasses_" with ".csv" gives
            // "metaclasses_yyyyMMdd.csv", so there is one file name per folder, application and
            // day.
            jobFileInfo.FileName = $"{jobFileInfo.FileName}{DateTime.Now:yyyyMMdd}{jobFileInfo.Extension}";

            string filePath = Path.Combine(jobFileInfo.RootPath, jobFileInfo.FileName);
            // With Force set, an existing file is ignored and a new job is started.
            if (System.IO.File.Exists(filePath) && !jobFileInfo.Force)
            {
                return JobResponse.CreateFinishResponse(
                    "Job done"
                    , string.Empty
                    , $"{Request.Scheme}://{Request.Host}/{jobFileInfo.FolderFile}/{appId}/{jobFileInfo.FileName}");
            }

            var jobId = await func.Invoke(user, appId, jobFileInfo);

            return JobResponse.CreateQueuedResponse(string.Empty, jobId);
        });
}
