/*
 * Carries the options for starting a remote-assist session. Only SessionKey is required, and it is
 * fixed at construction.
 */
using MvvmCross;
using System;

namespace ValriVio.Core.Adapters.Zoho
{
    [Preserve(AllMembers = true)]
    public sealed class ZohoAssistSesisonRequest
    {
        public ZohoAssistSesisonRequest(string sessionKey)
        {
            // A null key throws ArgumentNullException, but an empty string is accepted.
            SessionKey = sessionKey ?? throw new ArgumentNullException(nameof(sessionKey));
        }

        public string SessionKey { get; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public bool EnableFloatingHead { get; set; }

        public bool KeepAliveNotification { get; set; }

        public bool DownloadAddonOnStart { get; set; }
    }
}
