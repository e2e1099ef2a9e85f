/*
 * Owns one lazily opened SQLite connection to localstore.sqlite and runs caller operations against
 * it one at a time. Every entry point first waits on a one-slot semaphore, so opening, schema
 * setup, operations and closing never overlap. The first operation after construction or after
 * CloseAsync opens the file, stamps the schema version and creates the four cache and
 * offline-document tables. Errors from setup and operations are logged and passed to the exception
 * reporter instead of being rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using MvvmCross;

using Acr.UserDialogs;

using SQLite;
using Microsoft.Extensions.Logging;

using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Storage;

namespace ValriVio.Core.Services.Storage
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class SQLiteDatabase : ISQLiteDatabase
    {
        private const int DATABASE_VERSION = 0;
        private const string DatabaseName = "localstore.sqlite";

        /// <summary>
        /// Null until the first operation and again after CloseAsync; read and written only while
        /// the semaphore is held.
        /// </summary>
        private SQLiteAsyncConnection _sqliteConnection;

        private readonly ISettingsAdapter _settingsAdapter;
        private readonly ILocalFileStorageAdapter _localStorageAdapter;
        private readonly System.Threading.SemaphoreSlim _semaphore;
        private readonly IExceptionReporterAdapter _exceptionReporterAdapter;
        private readonly ILogger<SQLiteDatabase> _log;

        public SQLiteDatabase(ISettingsAdapter settingsAdapter, 
                                 ILocalFileStorageAdapter localStorageAdapter, 
                                 IExceptionReporterAdapter exceptionReporterAdapter, 
                                 ILogger<SQLiteDatabase> log)
        {
            _settingsAdapter = settingsAdapter;
            _localStorageAdapter = localStorageAdapter;
            _exceptionReporterAdapter = exceptionReporterAdapter;
            _log = log;

            // A count of 1 admits one caller at a time; SemaphoreSlim is not reentrant, so an
            // operation must not call back into RunInSQLiteContextAsync or CloseAsync or it waits
            // forever.
            _semaphore = new System.Threading.SemaphoreSlim(initialCount: 1);
        }

        private async Task InitAsync()
        {
            // An existing connection means setup already succeeded, so later calls return at once.
            if (_sqliteConnection != null)
                return;

            try
            {
                /// Get a file path where to save the database
                string sqlFilePath = await _localStorageAdapter.GetLocalFilePathAsync(DatabaseName);
                _log.LogDebug("SQLite database is saved on {0}", sqlFilePath);

                /// Create the connection
                _sqliteConnection = new SQLiteAsyncConnection(sqlFilePath, SQLiteOpenFlags.ReadWrite |
                                                                          SQLiteOpenFlags.Create |
                                                                          SQLiteOpenFlags.FullMutex);

                /// Upgrade the database schema if necessary
                await UpgradeIfNecessaryAsync();

                /// Initialize the tables
                await _sqliteConnection.CreateTableAsync<ApiCacheModel>();
                await _sqliteConnection.CreateTableAsync<ApiCacheSettingModel>();
                await _sqliteConnection.CreateTableAsync<OfflineDocumentItemModel>();
                await _sqliteConnection.CreateTableAsync<OfflineDocumentProviderItemModel>();
            }
            catch (Exception)
            {
                /// Roll back the database connection
                if (_sqliteConnection != null)
                {
                    // Closing and clearing the field makes the next operation retry the whole
                    // setup instead of reusing a half-initialized connection; the exception still
                    // propagates to the caller's catch.
                    await _sqliteConnection.CloseAsync();
                    _sqliteConnection = null;
                }
                throw;
            }
        }

        private async Task UpgradeIfNecessaryAsync()
        {
            // A freshly created database file reads 0 here.
            int currentVersion = await _sqliteConnection.GetVersionAsync();
            if (currentVersion == DATABASE_VERSION)
                return;

            // Any other stored version is overwritten with DATABASE_VERSION; no table changes run
            // here.
            await _sqliteConnection.SetVersionAsync(DATABASE_VERSION);
        }

        /// <summary>
        /// Read from the settings on each access, so they follow the current user and domain.
        /// </summary>
        public string DatabaseUserId => _settingsAdapter.UserId;
        public string DatabaseDomain => _settingsAdapter.SeldenorDomain;

        /// <summary>
        /// Awaits the operation under the semaphore; a failure, setup included, is logged and
        /// reported and the returned task completes normally. tag defaults to the calling member's
        /// name and appears in both.
        /// </summary>
        public async Task RunInSQLiteContextAsync(Func<SQLiteAsyncConnection, Task> operation, 
                                                  [CallerMemberName] string tag = "")
        {
            try
            {
                /// Enter into the semaphore
                await _semaphore.WaitAsync();
                _log.LogDebug("RunInSQLiteContextAsync: " + tag);

                /// Make sure that the database is initialized
                await InitAsync();

                /// Run the operation
                await operation(_sqliteConnection);
            }
            catch(Exception e)
            {
                _log.LogError(e, "{0} failed", nameof(RunInSQLiteContextAsync));
                _exceptionReporterAdapter.Log(e, nameof(SQLiteDatabase), tag);
            }
            finally
            {
                // Runs on every path, so a failed operation still lets the next caller in.
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Returns the operation's result, or default(T) on failure, such as null for a list or 0
        /// for an int, so callers cannot tell a failure from a genuine default.
        /// </summary>
        public async Task<T> RunInSQLiteContextAsync<T>(Func<SQLiteAsyncConnection, Task<T>> operation, [CallerMemberName] string tag = "")
        {
            try
            {
                /// Enter into the semaphore
                await _semaphore.WaitAsync();
                _log.LogDebug("RunInSQLiteContextAsync: " + tag);

                /// Make sure that the database is initialized
                await InitAsync();

                /// Return the result from the operation
                return await operation(_sqliteConnection);
            }
            catch(Exception e)
            {
                _log.LogError(e, "{0} failed", nameof(RunInSQLiteContextAsync));
                _exceptionReporterAdapter.Log(e, nameof(SQLiteDatabase), tag);

                return default;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task CloseAsync()
        {
            try
            {
                /// Enter into the semaphore
                await _semaphore.WaitAsync();

                // Closing with nothing open does nothing; the finally still releases the
                // semaphore.
                if (_sqliteConnection == null)
                    return;

                await _sqliteConnection.CloseAsync();
                _sqliteConnection = null;
                // Clears SQLite-net's shared connection pool so the next InitAsync opens a fresh
                // connection to the file.
                SQLiteAsyncConnection.ResetPool();
            }
            catch(Exception e)
            {
                _log.LogError(e, "{0} failed", nameof(CloseAsync));
                _exceptionReporterAdapter.Log(e, nameof(SQLiteDatabase), nameof(CloseAsync));
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
