using Android.OS;
using Android.Views.Autofill;
using Seldenor.PasswordAutofill.Core;
using Xamarin.Forms.Internals;
using Platform = Xamarin.Essentials.Platform;

namespace Seldenor.PasswordAutofill.Android
{
    /// <summary>
    /// The Android autofill service (API 26 and later); on older versions Commit does nothing.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PasswordAutofillAdapter : IPasswordAutofillAdapter
    {
        /// <summary>
        /// Ends the current activity's autofill session, so the service offers to save what was
        /// typed into the fields marked with TextContentTypeEffect.
        /// </summary>
        public void Commit()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            var autofillManager = Platform.CurrentActivity?.GetSystemService(Java.Lang.Class.FromType(typeof(AutofillManager))) as AutofillManager;
            autofillManager?.Commit();
        }
    }
}
