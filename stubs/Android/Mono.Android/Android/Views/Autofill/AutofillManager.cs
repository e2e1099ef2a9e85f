// Part of the Android host stand-in (Mono.Android), written from its callers' calls
// (Seldenor.PasswordAutofill.Android). The device has no password manager: a commit is written to the
// device log with the hints and texts of the current activity's marked fields.
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;
using Android.Widget;

namespace Android.Views.Autofill
{
    public sealed class AutofillManager : Java.Lang.Object
    {
        internal AutofillManager()
        {
        }

        public bool IsEnabled => true;

        public bool IsAutofillSupported => true;

        /// <summary>Ends the autofill session: the marked fields' values are what a password manager would offer to save.</summary>
        public void Commit()
        {
            var fields = new List<string>();
            var root = Device.CurrentActivity == null ? null : Device.GetContentView(Device.CurrentActivity);
            void Walk(View view)
            {
                var hints = view.GetAutofillHints();
                if (hints != null && hints.Length > 0 && view.ImportantForAutofill != ImportantForAutofill.No)
                {
                    var isPassword = hints.Contains(View.AutofillHintPassword);
                    fields.Add(string.Join("/", hints) + "=" + (view is TextView text ? (isPassword ? new string('*', text.Text.Length) : text.Text) : string.Empty));
                }

                if (view is ViewGroup group)
                {
                    for (int i = 0; i < group.ChildCount; i++)
                    {
                        Walk(group.GetChildAt(i));
                    }
                }
            }

            if (root != null)
            {
                Walk(root);
            }

            Device.WriteLog(Android.Util.LogPriority.Info, "AutofillManager", "commit " + string.Join(", ", fields));
        }

        public void Cancel() => Device.WriteLog(Android.Util.LogPriority.Info, "AutofillManager", "cancel");
    }
}
