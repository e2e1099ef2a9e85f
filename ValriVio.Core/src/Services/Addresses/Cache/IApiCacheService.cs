/*
 * Reads API results from a cache addressed by task and parameter strings. GetFromApiOrCacheAsync
 * also takes the API call as a delegate, and both methods may yield null.
 */
using MvvmCross;
using System;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses.Cache
{
    [Preserve(AllMembers = true)]
    public interface IApiCacheService
    {
        Task<T?> GetFromApiOrCacheAsync<T>(string task, string parameters, Func<Task<T?>> apiExecutor) where T : class;

        Task<T?> GetFromCacheAsync<T>(string task, string parameters) where T : class;
    }
}
