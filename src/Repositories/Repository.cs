/*
 * Implements the repository over the DbSet for T from the EF Core context it is given. GetAsync,
 * GetAllAsync, GetById and Count query at once, while the methods returning IQueryable only build
 * a query the caller runs later. Add, Update and Remove mark entities on the shared context and
 * write nothing themselves. The paged search builds its filters and order as Dynamic LINQ strings,
 * counts, pages, then maps rows by a select expression or by reflection.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using DataAccess;
using Microsoft.EntityFrameworkCore;
using Models;
using Shared.Helper;

namespace Infrastructure.Services.Repositories
{
    public class Repository<T, K> : IRepository<T, K> where T : class
    {
        private readonly DbSet<T> dbSet;

        public Repository(ApplicationDbContext dB)
        {
            dbSet = dB.Set<T>();
        }

        public async Task<T?> GetAsync(Expression<Func<T, bool>> filter)
        {
            return await dbSet.FirstOrDefaultAsync(filter);
        }

        public async Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> filter)
        {
            return await dbSet.Where(filter).ToListAsync();
        }

        public IQueryable<T> GetQueryable(Expression<Func<T, bool>>? filter)
        {
            return filter == null ? dbSet : dbSet.Where(filter);
        }

        public IQueryable<T> Include(Expression<Func<T, bool>> filter, params Expression<Func<T, object>>[] includes)
        {
            var query = dbSet.Where(filter);
            foreach (var include in includes)
            {
                query = query.Include(include);
            }
            return query;
        }

        /// <summary>
        /// Only for entities with a TenantId column.
        /// </summary>
        public IQueryable<T> GetByTenantId(Guid tenantId, Expression<Func<T, bool>> filter)
        {
            // EF.Property names the column as text, so this compiles for any T; the tenant
            // condition is applied before filter.
            return dbSet.Where(x => EF.Property<Guid>(x, "TenantId") == tenantId).Where(filter);
        }

        public T? GetById(K id)
        {
            // Find returns an entity the context already tracks with this key without querying,
            // and null when no row has the key.
            return dbSet.Find(id);
        }

        public int Count(Expression<Func<T, bool>> filter)
        {
            return dbSet.Count(filter);
        }

        public void Add(T entity)
        {
            dbSet.Add(entity);
        }

        public void AddRange(IEnumerable<T> entities)
        {
            dbSet.AddRange(entities);
        }

        public void Update(T entity)
        {
            // A row the context already tracks is left to change tracking, so only changed columns are written.
            if (dbSet.Entry(entity).State == EntityState.Detached)
            {
                // Update marks every column of a detached entity as modified, so the save writes
                // all of them.
                dbSet.Update(entity);
            }
        }

        public void Remove(T entity)
        {
            dbSet.Remove(entity);
        }

        public void RemoveRange(IEnumerable<T> entities)
        {
            dbSet.RemoveRange(entities);
        }

        /// <summary>
        /// One page of rows after the where expression and the request's filters: SearchTerm on
        /// Name, Status 1 (active) or 2 (inactive) on Active, Sort ("asc" or not) on SortKey, else
        /// the newest first. Without a select expression each row copies the entity's same-named
        /// properties (only those in takeColumns when it has any), CreatedAt as text in the
        /// timezone and format.
        /// </summary>
        public async Task<SearchPage> GetAllByDataTableFormatAsync<TDto>(SearchPage request, Expression<Func<T, TDto>>? selectExpression, Expression<Func<T, bool>>? whereExpression, Expression<Func<T, object>>[]? includes, string[] takeColumns, string timezone, string dateFormat) where TDto : new()
        {
            var query = whereExpression == null ? dbSet : dbSet.Where(whereExpression);
            foreach (var include in includes ?? [])
            {
                query = query.Include(include);
            }
            if (!string.IsNullOrEmpty(request.SearchTerm))
            {
                // Needs a string Name on T; lowercasing both sides lets a search term of 'spr'
                // match 'Spring'.
                query = query.Where("Name.ToLower().Contains(@0)", request.SearchTerm.ToLower());
            }
            if (request.Status != 0)
            {
                // Status 1 keeps rows with Active true; any other nonzero value, such as 2, keeps
                // Active false.
                query = query.Where("Active == @0", request.Status == 1);
            }
            var order = "CreatedAt descending";
            if (request.Sort != null && request.SortKey != null)
            {
                // A case-insensitive lookup that takes the declared name, so 'name' becomes
                // 'Name'; an unknown key leaves the default order.
                var sortKey = typeof(T).GetProperty(request.SortKey, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase)?.Name;
                if (sortKey != null)
                {
                    // Only an exact, case-sensitive 'asc' sorts ascending; anything else,
                    // including 'ASC', sorts descending.
                    order = request.Sort.Equals("asc") ? sortKey : sortKey + " descending";
                }
            }

            // Counted after filtering but before paging, so it covers every match.
            request.TotalCount = await query.CountAsync();
            // Example: 23 rows at PageSize 10 give 2.3, rounded up to 3 pages; 0 rows give 0
            // pages.
            request.TotalPages = (int)Math.Ceiling((double)request.TotalCount / request.PageSize);
            request.HasNext = request.CurrentPage < request.TotalPages;
            request.HasPrevious = request.CurrentPage > 1;
            // Example: page 3 at size 10 skips 20 rows and takes the next 10, after ordering.
            var page = query.OrderBy(order).Skip((request.CurrentPage - 1) * request.PageSize).Take(request.PageSize);
            if (selectExpression != null)
            {
                request.Data = await page.Select(selectExpression).ToListAsync();
                return request;
            }

            var rows = new List<TDto>();
            foreach (var entity in await page.ToListAsync())
            {
                var row = new TDto();
                // An empty takeColumns fills every writable property; otherwise a property's name
                // must match an entry exactly.
                foreach (var target in typeof(TDto).GetProperties().Where(p => p.CanWrite && (takeColumns.Length == 0 || takeColumns.Contains(p.Name))))
                {
                    // Matched by exact name on T; when T has no such property, value stays null
                    // and the target keeps its default.
                    var source = typeof(T).GetProperty(target.Name);
                    var value = source?.GetValue(entity);
                    // A DateTime source named CreatedAt going into a string target becomes text in
                    // the given timezone and format.
                    if (value is DateTime time && target.Name == "CreatedAt" && target.PropertyType == typeof(string))
                    {
                        target.SetValue(row, TimeZoneConverter.ConvertToTimezone(time, timezone, dateFormat));
                    }
                    else if (source != null && target.PropertyType.IsAssignableFrom(source.PropertyType))
                    {
                        // Other values are copied only when the types are assignable, so an int is
                        // never put into a string property.
                        target.SetValue(row, value);
                    }
                }
                rows.Add(row);
            }
            request.Data = rows;
            return request;
        }
    }
}
