using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using ValriVio.Core.Adapters;
using ValriVio.Core.Models.Dialogs;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Preserve = MvvmCross.PreserveAttribute;

namespace ValriVio.Droid.Adapters.Dialogs
{
    /// <summary>
    /// Acr's dialogs plus a confirm with a third, neutral button, shown as an AlertDialog on the
    /// activity the given function returns at the time of the call.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ExtendedUserDialogsAdapter : UserDialogsImpl, IExtendedUserDialogs
    {
        private readonly Func<Activity> _currentActivity;

        public ExtendedUserDialogsAdapter(Func<Activity> currentActivity) : base(currentActivity)
        {
            _currentActivity = currentActivity;
        }

        /// <summary>
        /// Calls OnExtendedAction with the text of the button the user chose. Disposing the
        /// returned handle dismisses the dialog without a choice.
        /// </summary>
        public IDisposable Confirm(ExtendedConfirmConfig config)
        {
            var activity = _currentActivity();
            AlertDialog dialog = null;
            var isDismissed = false;

            void Choose(string buttonText)
            {
                isDismissed = true;
                config.OnExtendedAction?.Invoke(buttonText);
            }

            activity.RunOnUiThread(() =>
            {
                if (isDismissed)
                {
                    return;
                }

                dialog = new AlertDialog.Builder(activity)
                    .SetTitle(config.Title)
                    .SetMessage(config.Message)
                    .SetPositiveButton(config.OkText, (sender, args) => Choose(config.OkText))
                    .SetNeutralButton(config.NeutralButtonText, (sender, args) => Choose(config.NeutralButtonText))
                    .SetNegativeButton(config.CancelText, (sender, args) => Choose(config.CancelText))
                    .Create();
                dialog.Show();
            });

            return new DismissAction(() => activity.RunOnUiThread(() =>
            {
                isDismissed = true;
                dialog?.Dismiss();
            }));
        }

        /// <summary>
        /// Completes with the text of the chosen button; cancelling the token dismisses the dialog
        /// and cancels the task.
        /// </summary>
        public Task<string> ConfirmAsync(ExtendedConfirmConfig config, CancellationToken? cancelToken = default)
        {
            var completion = new TaskCompletionSource<string>();
            var onExtendedAction = config.OnExtendedAction;
            config.OnExtendedAction = result =>
            {
                onExtendedAction?.Invoke(result);
                completion.TrySetResult(result);
            };

            var dialog = Confirm(config);
            cancelToken?.Register(() =>
            {
                dialog.Dispose();
                completion.TrySetCanceled();
            });

            return completion.Task;
        }

        private sealed class DismissAction : IDisposable
        {
            private readonly Action _dismiss;

            public DismissAction(Action dismiss)
            {
                _dismiss = dismiss;
            }

            public void Dispose()
            {
                _dismiss();
            }
        }
    }
}
