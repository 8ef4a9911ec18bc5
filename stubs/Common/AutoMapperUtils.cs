// Stand-in for the maker's GALREVAN.Framework: maps the properties of the same name through a
// Newtonsoft.Json round trip.
using Newtonsoft.Json;

namespace GALREVAN.Framework.Common;

public static class AutoMapperUtils
{
    public static TDestination AutoMap<TSource, TDestination>(this TSource source) =>
        JsonConvert.DeserializeObject<TDestination>(JsonConvert.SerializeObject(source))!;

    public static Pagination<TDestination> AutoMap<TSource, TDestination>(this Pagination<TSource> source) =>
        source.AutoMap<Pagination<TSource>, Pagination<TDestination>>();
}
