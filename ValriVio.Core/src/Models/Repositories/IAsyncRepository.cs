/*
 * Declares the asynchronous repository contract for class entities: a count, lookup by primary
 * key, full listing and predicate queries, single and range add, remove and update, and
 * truncation. Single-entity writes return an int or bool result; range writes return only a Task.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross;

namespace ValriVio.Core.Models.Repositories
{
    /// <summary>
    /// Asynchronous counterpart of <see cref="IRepository{TEntity}"/>.
    /// </summary>
    [Preserve(AllMembers = true)]
    public interface IAsyncRepository<TEntity> : IRepository where TEntity : class
    {
        Task<int> CountAsync();
        Task<TEntity> GetAsync(object pk);
        Task<IEnumerable<TEntity>> GetAllAsync();
        /// <summary>
        /// Predicates are expression trees, so an implementation can inspect them.
        /// </summary>
        Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);

        Task<int> AddAsync(TEntity entity);
        Task AddRangeAsync(IEnumerable<TEntity> entities);
        Task<bool> RemoveAsync(TEntity entity);
        Task RemoveRangeAsync(IEnumerable<TEntity> entities);
        Task<bool> UpdateAsync(TEntity entity);
        Task UpdateRangeAsync(IEnumerable<TEntity> entities);
        Task TruncateAsync();
    }
}
