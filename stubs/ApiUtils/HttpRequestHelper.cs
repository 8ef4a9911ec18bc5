// Stand-in for the maker's GALREVAN.Framework. Sign-in is not rebuilt: the signed-in user's
// application is "User:ApplicationId" in appsettings.json, and a request may name another one in
// the "x-application-id" header.
using GALREVAN.Framework.Business;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace GALREVAN.Framework.ApiUtils.Utils;

public interface IHttpRequestHelper
{
    RequestUser GetUser();

    /// <summary>The application id named by the request, or null when it names none.</summary>
    Guid? GetApplicationId();
}

public class HttpRequestHelper : IHttpRequestHelper
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IConfiguration _configuration;

    public HttpRequestHelper(IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _configuration = configuration;
    }

    public RequestUser GetUser() =>
        new RequestUser { ApplicationId = _configuration.GetValue<Guid>("User:ApplicationId") };

    public Guid? GetApplicationId() =>
        Guid.TryParse(_httpContextAccessor.HttpContext?.Request.Headers["x-application-id"], out var id) ? id : null;
}
