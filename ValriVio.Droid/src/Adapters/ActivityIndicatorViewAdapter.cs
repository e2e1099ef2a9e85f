/*
 * Maps the shared activity-indicator flag onto an Android notification: setting IsRunning to true
 * shows the Azure sync notification and setting it to false hides it.
 */
using ValriVio.Core.Adapters;
using ValriVio.Droid.Helpers;
using MvvmCross;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters
{
    [MvvmCross.Preserve(AllMembers = true)]
    public sealed class ActivityIndicatorViewAdapter : IActivityIndicatorViewAdapter
    {
        public bool IsRunning
        {
            // Reads return false whatever value was last set.
            get => false;
            set
            {
                if (value)
                {
                    NotificationsHelper.ShowAzureSyncNotification();
                }
                else
                {
                    NotificationsHelper.HideAzureSyncNotification();
                }
            }
        }
    }
}
