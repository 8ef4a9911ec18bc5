// Stand-in for the maker's GALREVAN.Framework: one page of a query's results.
namespace GALREVAN.Framework.Common;

public class Pagination<T>
{
    public List<T> Content { get; set; } = new();

    public int CurrentPage { get; set; }

    public int PageSize { get; set; }

    public int TotalRecords { get; set; }
}
