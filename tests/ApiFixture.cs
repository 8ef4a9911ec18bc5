using System.Net.Http.Json;
using GALREVAN.Framework.ApiUtils.Responses;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Metadata.Business;
using Hangfire;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.Metadata.ExportApis.Tests;

/// <summary>One host, started through Program and Startup, for every test; each test uses an application of its own.</summary>
public class ApiFixture : WebApplicationFactory<Program>
{
    public HttpClient CreateClient(Guid applicationId)
    {
        var client = CreateClient();
        client.DefaultRequestHeaders.Add("x-application-id", applicationId.ToString());
        return client;
    }

    public async Task SeedAsync(params object[] entities)
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<MetadataDbContext>();
        context.AddRange(entities);
        await context.SaveChangesAsync();
    }

    public static async Task<JobResponse> ReadJobAsync(HttpResponseMessage response)
    {
        Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ResponseObject<JobResponse>>())!.Data!;
    }

    /// <summary>Waits until the queued job has succeeded.</summary>
    public static async Task WaitForJobAsync(JobResponse queued)
    {
        Assert.Equal("queued", queued.Status);
        using var connection = JobStorage.Current.GetConnection();
        for (var i = 0; i < 100 && connection.GetStateData(queued.JobId)?.Name != "Succeeded"; i++)
        {
            await Task.Delay(100);
        }
        Assert.Equal("Succeeded", connection.GetStateData(queued.JobId)?.Name);
    }

    /// <summary>Runs the file job of request with force, then asks again without force: the answer is finished, with the link of the file.</summary>
    public static async Task<string> RunFileJobAsync(Func<bool, Task<HttpResponseMessage>> request)
    {
        await WaitForJobAsync(await ReadJobAsync(await request(true)));
        var finished = await ReadJobAsync(await request(false));
        Assert.Equal("finished", finished.Status);
        return finished.FilePath!;
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
