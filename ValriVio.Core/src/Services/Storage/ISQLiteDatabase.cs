/*
 * Runs callers' operations against a SQLiteAsyncConnection, either with or without a result. Also
 * exposes the user id and domain that the database is tied to.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin;
using SQLite;

namespace ValriVio.Core.Services.Storage
{
    [Preserve(AllMembers = true)]
    public interface ISQLiteDatabase
    {
        string DatabaseUserId { get; }
        string DatabaseDomain { get; }
        /// <summary>
        /// tag defaults to the calling member's name through CallerMemberName, so callers normally
        /// leave it out.
        /// </summary>
        Task RunInSQLiteContextAsync(Func<SQLiteAsyncConnection, Task> operation, [CallerMemberName] string tag = "");

        Task<T> RunInSQLiteContextAsync<T>(Func<SQLiteAsyncConnection, Task<T>> operation,
            [CallerMemberName] string tag = "");
    }
}
