/*
 * Defines a repository over reference-type entities with counting, lookup by key, predicate
 * queries, single and bulk writes, and Truncate. The empty non-generic base lets repositories be
 * held without naming their entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MvvmCross;

namespace ValriVio.Core.Models.Repositories
{
    /// <summary>
    /// Common base of the synchronous and asynchronous repositories.
    /// </summary>
    [Preserve(AllMembers = true)]
    public interface IRepository
    {
    }

    [Preserve(AllMembers = true)]
    public interface IRepository<TEntity> : IRepository where TEntity : class
    {
        int Count();
        TEntity Get(object pk);
        IEnumerable<TEntity> GetAll();
        /// <summary>
        /// Predicates arrive as expression trees rather than delegates, so an implementation can
        /// inspect or translate them.
        /// </summary>
        IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate);
        TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate);

        /// <summary>
        /// Add returns an int, while Remove and Update return bool.
        /// </summary>
        int Add(TEntity entity);
        void AddRange(IEnumerable<TEntity> entities);
        bool Remove(TEntity entity);
        void RemoveRange(IEnumerable<TEntity> entities);
        bool Update(TEntity entity);
        void UpdateRange(IEnumerable<TEntity> entities);
        void Truncate();
    }
}
