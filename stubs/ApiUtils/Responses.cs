// Stand-in for the maker's GALREVAN.Framework: the envelopes that the API answers with.
using GALREVAN.Framework.Common;

namespace GALREVAN.Framework.ApiUtils.Responses;

public class ResponseObject<T>
{
    public T? Data { get; set; }

    public string? Message { get; set; }
}

public class ResponseList<T> : ResponseObject<List<T>>
{
}

public class ResponsePagination<T> : ResponseObject<Pagination<T>>
{
}
