/*
 * Wraps API calls with a SQLite-backed fallback cache. GetFromApiOrCacheAsync runs the caller's
 * delegate and stores a successful result as JSON. The stored row is keyed by the current database
 * user and domain plus the task and parameters strings. If the call or the cache write throws, it
 * returns the stored copy instead, or rethrows when there is none. GetFromCacheAsync reads the
 * stored copy without calling the API.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using ValriVio.Core.Models.Storage;
using ValriVio.Core.Services.API;
using ValriVio.Core.Services.Storage;

namespace ValriVio.Core.Services.Addresses.Cache
{
	[Preserve(AllMembers = true)]
	public class ApiCacheService : IApiCacheService
	{
		readonly IJsonConverterService _jsonConverterService;
		readonly ISQLiteDatabase _sqliteDatabase;

		public ApiCacheService(
			IJsonConverterService jsonConverterService,
			ISQLiteDatabase sqliteDatabase)
		{
			_jsonConverterService = jsonConverterService;
			_sqliteDatabase = sqliteDatabase;
		}

		public async Task<T> GetFromApiOrCacheAsync<T>(
			string task, string parameters, Func<Task<T>> apiExecutor)
			where T : class
		{
			T r;
			try
			{
				r = await apiExecutor();
				await UpdateCacheAsync(r, task, parameters);
			}
			catch (Exception)
			{
				// Any exception lands here, including one from writing the cache after a
				// successful call. When the cache also yields null, the original exception is
				// rethrown.
				r = await LoadFromCacheAsync<T>(task, parameters);
				if (r == null)
				{
					throw;
				}
			}
			return r;
		}

		public Task<T> GetFromCacheAsync<T>(
			string task, string parameters)
			where T : class
		{
			return LoadFromCacheAsync<T>(task, parameters);
		}

		/// <summary>
		/// Returns the row count reported by SQLite. An existing row keeps its key fields and only
		/// gets the new JSON and a local-time timestamp; otherwise a new row is inserted.
		/// </summary>
		async Task<int> UpdateCacheAsync<T>(T value, string task, string parameters) where T : class
		{
			var json = _jsonConverterService.Serialize(value);

			var cacheModel = await FindCacheModelAsync(task, parameters);

			if (cacheModel != null)
			{
				cacheModel.Response = json;
				cacheModel.LastUpdated = DateTime.Now;
				return await _sqliteDatabase.RunInSQLiteContextAsync(
					sqlite => sqlite.InsertOrReplaceAsync(cacheModel));
			}

			var toBeSaved = new ApiCacheModel
			{
				SeldenorUserId = _sqliteDatabase.DatabaseUserId,
				SeldenorDomain = _sqliteDatabase.DatabaseDomain,
				Task = task,
				Parameters = parameters,
				Response = json,
				LastUpdated = DateTime.Now
			};

			return await _sqliteDatabase.RunInSQLiteContextAsync(
				sqlite => sqlite.InsertAsync(toBeSaved));
		}

		async Task<T> LoadFromCacheAsync<T>(string task, string parameters) where T : class
		{
			var cached = await FindCacheModelAsync(task, parameters);

			// Null when no row matches or the matching row has no stored response.
			return cached?.Response == null
				? null
				: _jsonConverterService.Deserialize<T>(cached.Response);
		}

		Task<ApiCacheModel> FindCacheModelAsync(string task, string parameters)
		{
			var userId = _sqliteDatabase.DatabaseUserId;
			var domain = _sqliteDatabase.DatabaseDomain;
			// Returns the first row matching all four keys, or null. Rows stored for another
			// database user or domain are never returned.
			return _sqliteDatabase.RunInSQLiteContextAsync(sqlite => sqlite
				.Table<ApiCacheModel>()
				.Where(next =>
						 next.SeldenorUserId == userId &&
						 next.SeldenorDomain == domain &&
						 next.Task == task &&
						 next.Parameters == parameters)
				.FirstOrDefaultAsync());
		}
	}
}
