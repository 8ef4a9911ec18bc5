/*
 * Queries the metaclasses of one application through the EF Core context, either a filtered,
 * sorted page of them or a single one by id. Every query first keeps only the rows whose
 * ApplicationId matches the caller's, so an id that belongs to another application is not found.
 * GetAllAsync builds one IQueryable from the filters and the sort, then runs it twice: once to
 * count the matches and once to fetch the page.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Metadata.Entities;
using GALREVAN.Metadata.Models;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Metadata.Business;

public interface IMetaClassService
{
    Task<Pagination<MetaClass>> GetAllAsync(Guid applicationId, MetaClassQueryModel query);

    Task<MetaClass?> FindAsync(Guid applicationId, Guid id);
}

public class MetaClassService : IMetaClassService
{
    private readonly MetadataDbContext _context;

    public MetaClassService(MetadataDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The application's classes that the query selects, sorted by the property it names ("-" in
    /// front for descending, by Code when empty), one page of them.
    /// </summary>
    public async Task<Pagination<MetaClass>> GetAllAsync(Guid applicationId, MetaClassQueryModel query)
    {
        var metaClasses = _context.MetaClasses.Where(x => x.ApplicationId == applicationId);

        // ListId?.Count > 0 is false both for a null list and for an empty one, so in either case
        // no id filter is added.
        if (query.ListId?.Count > 0)
        {
            metaClasses = metaClasses.Where(x => query.ListId.Contains(x.Id));
        }

        if (!string.IsNullOrEmpty(query.FullTextSearch))
        {
            metaClasses = metaClasses.Where(x => x.Code.Contains(query.FullTextSearch) || x.Name.Contains(query.FullTextSearch));
        }

        // A leading '+' or '-' is stripped to get the property name. For example, "-Code" sorts by
        // Code descending, while "+Name" and "Name" both sort by Name ascending.
        var sort = string.IsNullOrWhiteSpace(query.Sort) ? nameof(MetaClass.Code) : query.Sort.Trim();
        var property = sort.TrimStart('+', '-');
        // EF.Property resolves the column name only when the query runs, so a name that is not a
        // property of MetaClass throws at CountAsync, not here.
        metaClasses = sort.StartsWith('-')
            ? metaClasses.OrderByDescending(x => EF.Property<object>(x, property))
            : metaClasses.OrderBy(x => EF.Property<object>(x, property));

        // The count covers every filtered row, not just the page. The skip is (CurrentPage - 1) *
        // PageSize, so page 2 with size 1 skips one row.
        return new Pagination<MetaClass>
        {
            TotalRecords = await metaClasses.CountAsync(),
            CurrentPage = query.CurrentPage,
            PageSize = query.PageSize,
            Content = await metaClasses.Skip((query.CurrentPage - 1) * query.PageSize).Take(query.PageSize).ToListAsync()
        };
    }

    /// <summary>
    /// Returns null when the id is unknown or belongs to another application.
    /// </summary>
    public async Task<MetaClass?> FindAsync(Guid applicationId, Guid id) =>
        await _context.MetaClasses.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
}
