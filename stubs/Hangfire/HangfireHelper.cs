// Stand-in for the maker's GALREVAN.Framework: asks Hangfire's storage which jobs are waiting or running.
using global::Hangfire;

namespace GALREVAN.Framework.Hangfire;

public static class HangfireHelper
{
    /// <summary>True while a job whose method is named functionName is enqueued or processing.</summary>
    public static bool IsJobRunning(string functionName)
    {
        var monitoring = JobStorage.Current.GetMonitoringApi();
        var enqueued = monitoring.Queues().SelectMany(queue => monitoring.EnqueuedJobs(queue.Name, 0, (int)queue.Length).Select(job => job.Value.Job));
        var processing = monitoring.ProcessingJobs(0, (int)monitoring.ProcessingCount()).Select(job => job.Value.Job);

        return enqueued.Concat(processing).Any(job => job?.Method.Name == functionName);
    }
}
