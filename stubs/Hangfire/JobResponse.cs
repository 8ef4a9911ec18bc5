// Stand-in for the maker's GALREVAN.Framework: what a file job's route answers.
namespace GALREVAN.Framework.Hangfire;

public class JobResponse
{
    public string Status { get; set; } = string.Empty;

    public string? Message { get; set; }

    public string? JobId { get; set; }

    public string? FilePath { get; set; }

    public static JobResponse CreateInQueueResponse(string message) =>
        new JobResponse { Status = "in queue", Message = message };

    public static JobResponse CreateQueuedResponse(string message, string jobId) =>
        new JobResponse { Status = "queued", Message = message, JobId = jobId };

    public static JobResponse CreateFinishResponse(string message, string jobId, string filePath) =>
        new JobResponse { Status = "finished", Message = message, JobId = jobId, FilePath = filePath };
}
