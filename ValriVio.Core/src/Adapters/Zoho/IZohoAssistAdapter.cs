/*
 * Remote-assist contract: check IsSupported, start a session from a ZohoAssistSesisonRequest,
 * query IsSessionAlive, and end the session.
 */
using MvvmCross;
using System.Threading.Tasks;

namespace ValriVio.Core.Adapters.Zoho
{
    [Preserve(AllMembers = true)]
    public interface IZohoAssistAdapter
    {
        bool IsSupported { get; }

        bool IsSessionAlive { get; }

        Task StartSessionAsync(ZohoAssistSesisonRequest model);

        Task EndSessionAsync();
    }
}
