/*
 * Hands out a session id as a Guid and invalidates a given session id.
 */
using MvvmCross;
using System;
using System.Threading.Tasks;

namespace ValriVio.Core.Services.Addresses
{
    [Preserve(AllMembers = true)]
    public interface ISeldenorSessionProvider
    {
        Task<Guid> GetSessionIdAsync();

        Task InvalidateSessionAsync(Guid sessionId);
    }
}
