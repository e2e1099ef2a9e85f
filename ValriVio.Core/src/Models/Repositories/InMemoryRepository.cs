/*
 * Keeps entities in an in-memory list and serves the repository operations over it, taking one
 * shared lock object around each access to the list. Find and GetAll return copies made with
 * ToList, so callers can enumerate them after the lock is released. Get always returns null,
 * Update always returns false and UpdateRange does nothing. Derived classes can override these
 * members and use Lock and Container for their own operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross;

namespace ValriVio.Core.Models.Repositories
{
    [Preserve(AllMembers = true)]
    public class InMemoryRepository<TEntity> : IRepository<TEntity>
        where TEntity : class, new()
    {
        /// <summary>
        ///     Object that can be use to lock this object to make it thread safe.
        /// </summary>
        protected readonly object Lock;

        /// <summary>
        ///     Container that hold the entity collection that was stored.
        /// </summary>
        protected List<TEntity> Container { get; }

        /// <summary>
        ///     Initialize a new instance of <see cref="InMemoryRepository{T}" />.
        /// </summary>
        public InMemoryRepository()
        {
            Lock = new object();
            Container = new List<TEntity>();
        }

        #region Connectivity

        /// <inheritdoc />
        public virtual int Add(TEntity entity)
        {
            lock (Lock)
            {
                Container.Add(entity);
            }

            // The count is fixed at 1 for the one added entity; a null entity is added as well,
            // since List accepts null.
            return 1;
        }

        /// <inheritdoc />
        public virtual void AddRange(IEnumerable<TEntity> entities)
        {
            lock (Lock)
            {
                Container.AddRange(entities);
            }
        }

        /// <inheritdoc />
        public virtual int Count()
        {
            lock (Lock)
            {
                return Container.Count;
            }
        }

        /// <inheritdoc />
        public virtual IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            lock (Lock)
            {
                // The expression is compiled on every call; ToList makes the result a snapshot, so
                // later Add or Remove calls don't change what the caller is iterating.
                return Container.Where(predicate.Compile()).ToList();
            }
        }

        /// <inheritdoc />
        public virtual TEntity FirstOrDefault(Expression<Func<TEntity, bool>> predicate)
        {
            lock (Lock)
            {
                // Returns the first match in insertion order, or null when nothing matches.
                return Container.FirstOrDefault(predicate.Compile());
            }
        }

        /// <inheritdoc />
        public virtual TEntity Get(object pk)
        {
            return null;
        }

        /// <inheritdoc />
        public virtual IEnumerable<TEntity> GetAll()
        {
            lock (Lock)
            {
                // The list is copied before it is wrapped read-only, so a caller can't cast the
                // result back to the live list.
                return Container.ToList().AsReadOnly().AsEnumerable();
            }
        }

        /// <inheritdoc />
        public virtual bool Remove(TEntity entity)
        {
            lock (Lock)
            {
                // Removes only the first entry that Equals the entity, and returns false when
                // there is none.
                return Container.Remove(entity);
            }
        }

        /// <inheritdoc />
        public virtual void RemoveRange(IEnumerable<TEntity> entities)
        {
            // A null sequence is ignored rather than thrown on; the check sits outside the lock
            // because it reads no shared state.
            if (entities == null)
                return;

            lock (Lock)
            {
                // Duplicates in the argument each remove one more matching entry.
                foreach (var entity in entities)
                    Container.Remove(entity);
            }
        }

        /// <inheritdoc />
        public virtual void Truncate()
        {
            lock (Lock)
            {
                Container.Clear();
            }
        }

        /// <inheritdoc />
        public virtual bool Update(TEntity entity)
        {
            return false;
        }

        /// <inheritdoc />
        public virtual void UpdateRange(IEnumerable<TEntity> entities)
        {
        }

        #endregion
    }
}
