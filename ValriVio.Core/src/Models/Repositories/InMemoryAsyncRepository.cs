using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;

namespace ValriVio.Core.Models.Repositories
{
    /// <summary>
    /// List-backed repository. Every member that touches Container runs under a single-permit
    /// semaphore, so those operations never overlap.
    /// </summary>
    [Preserve(AllMembers = true)]
    public abstract class InMemoryAsyncRepository<TEntity> : IAsyncRepository<TEntity>
        where TEntity : class, new()
    {
        /// <summary>
        ///     <para>
        ///         <see cref="SemaphoreSlim" /> object that can be use to lock the thread.
        ///     </para>
        ///     <para>
        ///         The semaphore's initial count is set to its maximum count.
        ///     </para>
        /// </summary>
        protected SemaphoreSlim WriteSemaphore { get; }

        /// <summary>
        ///     Container that hold the entity collection that was stored.
        /// </summary>
        protected List<TEntity> Container { get; }

        /// <summary>
        ///     Initialize a new instance of <see cref="InMemoryAsyncRepository{TEntity}" />.
        /// </summary>
        public InMemoryAsyncRepository()
        {
            // A count of 1 admits one caller at a time. Waiting callers await instead of blocking
            // a thread.
            WriteSemaphore = new SemaphoreSlim(1);
            Container = new List<TEntity>();
        }


        /// <summary>
        ///     <para>
        ///         Invokes the function in this context.
        ///     </para>
        ///     Access to this function is protected by a <see cref="SemaphoreSlim" />.
        /// </summary>
        /// <param name="action">
        ///     The <see cref="Action" /> to be performed.
        /// </param>
        protected virtual async Task ExecuteInContextAsync(Action action)
        {
            // The semaphore is not reentrant. A nested ExecuteInContextAsync call made from inside
            // action waits until this call releases.
            await WriteSemaphore.WaitAsync();

            try
            {
                action.Invoke();
            }
            finally
            {
                // Release runs in finally, so an exception from action still frees the semaphore.
                // The exception reaches the caller through the returned task.
                WriteSemaphore.Release();
            }
        }

        /// <summary>
        ///     <para>
        ///         Invokes the function in this context.
        ///     </para>
        ///     Access to this function is protected by a <see cref="SemaphoreSlim" />.
        /// </summary>
        /// <param name="func">
        ///     The <see cref="Func{TResult}" /> to be performed.
        /// </param>
        /// <typeparam name="TResult">
        /// </typeparam>
        protected virtual async Task<TResult> ExecuteInContextAsync<TResult>(Func<TResult> func)
        {
            await WriteSemaphore.WaitAsync();

            try
            {
                return func.Invoke();
            }
            finally
            {
                // Same release rule as the Action overload. The result is produced while the
                // semaphore is held.
                WriteSemaphore.Release();
            }
        }

        #region Connectivity

        /// <inheritdoc />
        public virtual Task<int> AddAsync(TEntity entity)
        {
            return ExecuteInContextAsync(() =>
            {
                Container.Add(entity);
                // Always reports 1. The list accepts duplicates and null.
                return 1;
            });
        }

        /// <inheritdoc />
        public virtual Task AddRangeAsync(IEnumerable<TEntity> entities)
        {
            // A null entities makes AddRange throw ArgumentNullException, which surfaces as a
            // faulted task.
            return ExecuteInContextAsync(() => { Container.AddRange(entities); });
        }

        /// <inheritdoc />
        public virtual Task<int> CountAsync()
        {
            return ExecuteInContextAsync(() => Container.Count);
        }

        /// <inheritdoc />
        public virtual Task<IEnumerable<TEntity>> FindAsync(Expression<Func<TEntity, bool>> predicate)
        {
            // The expression is compiled on every call.
            return ExecuteInContextAsync(() => Container.Where(predicate.Compile()).ToList().AsEnumerable());
        }

        /// <inheritdoc />
        public virtual Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return ExecuteInContextAsync(() => Container.FirstOrDefault(predicate.Compile()));
        }

        /// <inheritdoc />
        public virtual Task<TEntity> GetAsync(object pk)
        {
            return Task.FromResult<TEntity>(null);
        }

        /// <inheritdoc />
        public virtual Task<IEnumerable<TEntity>> GetAllAsync()
        {
            return ExecuteInContextAsync(() => Container.ToList().AsReadOnly().AsEnumerable());
        }

        /// <inheritdoc />
        public virtual Task<bool> RemoveAsync(TEntity entity)
        {
            // Removes only the first element that Equals entity. Returns false when none matches.
            return ExecuteInContextAsync(() => Container.Remove(entity));
        }

        /// <inheritdoc />
        public virtual Task RemoveRangeAsync(IEnumerable<TEntity> entities)
        {
            return ExecuteInContextAsync(() =>
            {
                // A null sequence is a no-op, unlike AddRangeAsync, which throws.
                if (entities == null)
                    return;

                // Each entity removes at most one occurrence, so duplicates in Container survive a
                // single pass.
                foreach (var entity in entities)
                    Container.Remove(entity);
            });
        }

        /// <inheritdoc />
        public virtual Task TruncateAsync()
        {
            return ExecuteInContextAsync(() => { Container.Clear(); });
        }

        /// <inheritdoc />
        public virtual Task<bool> UpdateAsync(TEntity entity)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public virtual Task UpdateRangeAsync(IEnumerable<TEntity> entities)
        {
            return Task.CompletedTask;
        }

        #endregion
    }
}
