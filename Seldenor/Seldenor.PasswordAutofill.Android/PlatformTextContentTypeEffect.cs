using System.Linq;
using Android.OS;
using Android.Views;
using Seldenor.PasswordAutofill.Core;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ResolutionGroupName("Seldenor")]
[assembly: ExportEffect(typeof(Seldenor.PasswordAutofill.Android.PlatformTextContentTypeEffect), nameof(Seldenor.PasswordAutofill.Core.TextContentTypeEffect))]

namespace Seldenor.PasswordAutofill.Android
{
    /// <summary>
    /// Tells the autofill service (API 26 and later) that the native field holds a user name or a
    /// password, as the element's TextContentTypeEffect says.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class PlatformTextContentTypeEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var effect = (TextContentTypeEffect)Element.Effects.FirstOrDefault(e => e is TextContentTypeEffect);
            if (effect == null || Control == null || Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return;
            }

            Control.ImportantForAutofill = ImportantForAutofill.Yes;
            Control.SetAutofillHints(effect.Type == TextContentType.Password ? AView.AutofillHintPassword : AView.AutofillHintUsername);
        }

        protected override void OnDetached()
        {
        }
    }
}
