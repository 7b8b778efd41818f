/*
 * Declares generic data access for entity type T with key type K: reads that run at once, queries
 * returned as IQueryable for the caller to extend, a count, adds, updates and removals, and one
 * paged search that fills and returns a SearchPage.
 */
using System.Linq.Expressions;
using Models;

namespace Infrastructure.Services.Repositories
{
    /// <summary>
    /// Reads and stages writes of one entity type; the unit of work saves them.
    /// </summary>
    public interface IRepository<T, K> where T : class
    {
        Task<T?> GetAsync(Expression<Func<T, bool>> filter);
        Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> filter);
        IQueryable<T> GetQueryable(Expression<Func<T, bool>>? filter);
        IQueryable<T> Include(Expression<Func<T, bool>> filter, params Expression<Func<T, object>>[] includes);
        /// <summary>
        /// Keeps only the rows whose TenantId matches, then applies filter.
        /// </summary>
        IQueryable<T> GetByTenantId(Guid tenantId, Expression<Func<T, bool>> filter);
        T? GetById(K id);
        int Count(Expression<Func<T, bool>> filter);
        void Add(T entity);
        void AddRange(IEnumerable<T> entities);
        void Update(T entity);
        void Remove(T entity);
        void RemoveRange(IEnumerable<T> entities);
        Task<SearchPage> GetAllByDataTableFormatAsync<TDto>(SearchPage request, Expression<Func<T, TDto>>? selectExpression, Expression<Func<T, bool>>? whereExpression, Expression<Func<T, object>>[]? includes, string[] takeColumns, string timezone, string dateFormat) where TDto : new();
    }
}
