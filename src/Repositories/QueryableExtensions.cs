using System.Linq.Dynamic.Core;
using Models;

namespace Infrastructure.Services.Repositories
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// Orders by up to four columns, in the order given; a column left empty is passed over.
        /// A sort order other than "desc" sorts ascending.
        /// </summary>
        public static IQueryable<T> OrderByProperties<T>(this IQueryable<T> query, string? sortColumn, string? sortOrder, string? sortColumn1, string? sortOrder1, string? sortColumn2, string? sortOrder2, string? sortColumn3, string? sortOrder3, string timeZone, string dateTimeFormat)
        {
            var orderings = new[] { (sortColumn, sortOrder), (sortColumn1, sortOrder1), (sortColumn2, sortOrder2), (sortColumn3, sortOrder3) }
                .Where(x => !string.IsNullOrEmpty(x.Item1))
                .Select(x => x.Item1 + (string.Equals(x.Item2, "desc", StringComparison.OrdinalIgnoreCase) ? " descending" : string.Empty))
                .ToList();
            return orderings.Any() ? query.OrderBy(string.Join(", ", orderings)) : query;
        }

        /// <summary>
        /// CurrentPage counts from 1.
        /// </summary>
        public static IQueryable<T> GetPage<T>(this IQueryable<T> query, SearchPage search)
        {
            return query.Skip((search.CurrentPage - 1) * search.PageSize).Take(search.PageSize);
        }
    }
}
