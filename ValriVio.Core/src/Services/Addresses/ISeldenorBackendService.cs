/*
 * Executes backend queries in three forms: database queries, web API queries and database
 * multi-queries. Database and web API queries can return a raw Stream or a typed response, and can
 * also be sent as POST with HttpContent. Every call carries a tag string and a CancellationToken
 * that has no default.
 */
using ValriVio.Core.Models.API.Addresses;
using ValriVio.Core.Models.API.Addresses.Documents;
using ValriVio.Core.Models.API.Addresses.Queries;
using MvvmCross;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public interface ISeldenorBackendService
    {
        /// <summary>
        /// The Stream overloads have no TResponse, so no response model type applies to them.
        /// </summary>
        Task<Stream> ExecuteStreamQueryAsync(SeldenorDatabaseQuery query, string tag, CancellationToken cancellationToken);

        Task<Stream> ExecuteStreamQueryAsync(SeldenorWebApiQuery query, string tag, CancellationToken cancellationToken);

        /// <summary>
        /// The constraint ties each query kind to its response base: database queries to
        /// SeldenorBackendResponseModel.
        /// </summary>
        Task<TResponse> ExecuteQueryAsync<TResponse>(SeldenorDatabaseQuery query, string tag, CancellationToken cancellationToken) where TResponse : SeldenorBackendResponseModel;

        Task<TResponse> ExecutePostQueryAsync<TResponse>(SeldenorDatabaseQuery query, HttpContent httpContent, string tag, CancellationToken cancellationToken) where TResponse : SeldenorBackendResponseModel;

        /// <summary>
        /// Web API queries must use SeldenorWebApiResponseModel types.
        /// </summary>
        Task<TResponse> ExecuteQueryAsync<TResponse>(SeldenorWebApiQuery query, string tag, CancellationToken cancellationToken) where TResponse : SeldenorWebApiResponseModel;

        Task<TResponse> ExecutePostQueryAsync<TResponse>(SeldenorWebApiQuery query, HttpContent httpContent, string tag, CancellationToken cancellationToken) where TResponse : SeldenorWebApiResponseModel;

        /// <summary>
        /// Multi-queries share the database response base and have no POST or Stream form here.
        /// </summary>
        Task<TResponse> ExecuteQueryAsync<TResponse>(SeldenorDatabaseMultiQuery query, string tag, CancellationToken cancellationToken) where TResponse : SeldenorBackendResponseModel;
    }
}
