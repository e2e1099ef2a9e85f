/*
 * Copies text to the Android clipboard through the clipboard service of the activity
 * Xamarin.Essentials reports as current; null text or a missing clipboard service leaves the
 * clipboard as it was.
 */
using Android.App;
using Android.Content;
using GardaRia.Droid.Sharing;
using ValriVio.Core.Adapters;
using MvvmCross;
using Xamarin.Essentials;

namespace GardaRia.Droid.Sharing
{
    [Preserve(AllMembers = true)]
    public class ClipboardAdapter : IClipboardAdapter
    {
        /// <summary>
        /// Read on every call, so the service lookup uses whichever activity is current at copy
        /// time.
        /// </summary>
        private Activity CurrentActivity
        {
            get
            {
                return Platform.CurrentActivity;
            }
        }

        public ClipboardAdapter()
        {
        }

        public void CopyToClipboard(string text)
        {
            if (text == null)
            {
                return;
            }
            var clipboardManager = (ClipboardManager)CurrentActivity.GetSystemService(Context.ClipboardService);
            if (clipboardManager != null)
            {
                clipboardManager.Text = text;
            }
        }
    }
}
