/*
 * Supplies the web API client id as a Guid and the handshake data, both asynchronously.
 */
using MvvmCross;
using ValriVio.Core.Models.API;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.API
{
    [Preserve(AllMembers = true)]
    public interface ISeldenorWebApiClientIdProvider
    {
        Task<Guid> GetClientIdAsync();

        Task<HandshakeResponseModel> GetHandshakeDataAsync();
    }
}
