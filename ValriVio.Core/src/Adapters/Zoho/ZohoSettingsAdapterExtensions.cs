/*
 * Builds a ZohoAssistSesisonRequest from the current settings.
 */
using ValriVio.Core.Adapters;
using MvvmCross;

namespace ValriVio.Core.Adapters.Zoho
{
    [Preserve(AllMembers = true)]
    public static class ZohoSettingsAdapterExtensions
    {
        public static ZohoAssistSesisonRequest CreateRequest(this ISettingsAdapter self, string sessionKey)
        {
            // The constructor runs first, so a null sessionKey throws before any setting is read.
            // Email is filled from UserId, and KeepAliveNotification is the only option switched
            // on.
            return new ZohoAssistSesisonRequest(sessionKey)
            {
                UserName = self.UserFullName,
                Email = self.UserId,
                EnableFloatingHead = false,
                KeepAliveNotification = true,
                DownloadAddonOnStart = false
            };
        }
    }
}
