// Stand-in for Acr.UserDialogs (Android): the dialogs service, written from the app's calls. Every dialog is
// put on the device's screen (Android.StandIn.Device.Dialogs) with its title, message, buttons and, for a
// prompt, its text input; it completes with the answer the user gives there (on the main thread). Toasts
// go away after their duration; loading indicators stay until hidden (or cancelled when they offer it).
// The members are virtual, and the protected Show helpers let a subclass show dialogs of its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.StandIn;

namespace Acr.UserDialogs
{
    public class UserDialogsImpl : IUserDialogs
    {
        /// <summary>What a dialog closed without a choice answers (back, cancellation).</summary>
        protected const int Dismissed = -1;

        readonly object _loadingLock = new object();
        IProgressDialog _loading;

        public UserDialogsImpl(Func<Activity> getTopActivity)
        {
            TopActivityFunc = getTopActivity ?? throw new ArgumentNullException(nameof(getTopActivity));
        }

        /// <summary>The activity the dialogs belong to (read at each dialog).</summary>
        protected Func<Activity> TopActivityFunc { get; }

        #region Alert

        public virtual IDisposable Alert(string message, string title = null, string okText = null)
        {
            var config = new AlertConfig { Message = message, Title = title };
            if (okText != null)
            {
                config.OkText = okText;
            }

            return Show("alert", config.Title, config.Message, new[] { config.OkText }, true, config, null, _ => { });
        }

        public virtual async Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            await ShowAsync("alert", config.Title, config.Message, new[] { config.OkText }, true, config, null, cancelToken).ConfigureAwait(false);
        }

        #endregion

        #region Action sheet

        /// <summary>The buttons, then the destructive and the cancel choice; completes with the label chosen (the cancel label when dismissed).</summary>
        public virtual async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var labels = new List<string>(buttons ?? Array.Empty<string>());
            if (destructive != null)
            {
                labels.Add(destructive);
            }

            if (cancel != null)
            {
                labels.Add(cancel);
            }

            var (index, _) = await ShowAsync("action-sheet", title, null, labels, cancel != null, null, null, cancelToken).ConfigureAwait(false);
            return index == Dismissed ? cancel : labels[index];
        }

        #endregion

        #region Confirm

        /// <summary>OK and cancel; true for OK, false for cancel or dismissal.</summary>
        public virtual async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var (index, _) = await ShowAsync("confirm", config.Title, config.Message, new[] { config.OkText, config.CancelText }, true, config, null, cancelToken).ConfigureAwait(false);
            return index == 0;
        }

        public virtual Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var config = new ConfirmConfig { Message = message, Title = title };
            if (okText != null)
            {
                config.OkText = okText;
            }

            if (cancelText != null)
            {
                config.CancelText = cancelText;
            }

            return ConfirmAsync(config, cancelToken);
        }

        #endregion

        #region Prompt

        /// <summary>
        /// A text input with OK and cancel, starting with the config's text and showing its placeholder.
        /// The answer is what the field takes: digits only for a number, at most MaxLength characters.
        /// </summary>
        public virtual async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var (index, text) = await ShowAsync("prompt", config.Title, config.Message, new[] { config.OkText, config.CancelText }, true, config,
                dialog =>
                {
                    dialog.HasInput = true;
                    dialog.InputText = config.Text ?? string.Empty;
                    dialog.InputHint = config.Placeholder;
                }, cancelToken).ConfigureAwait(false);

            return new PromptResult(index == 0, FilterInput(text, config));
        }

        static string FilterInput(string text, PromptConfig config)
        {
            text = text ?? string.Empty;
            if (config.InputType == InputType.Number)
            {
                text = new string(text.Where(char.IsDigit).ToArray());
            }

            if (config.MaxLength.HasValue && text.Length > config.MaxLength.Value)
            {
                text = text.Substring(0, Math.Max(0, config.MaxLength.Value));
            }

            return text;
        }

        #endregion

        #region Loading

        /// <summary>A loading indicator with its title; with onCancel it offers a cancel button that hides it and calls onCancel.</summary>
        public virtual IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var progress = new ProgressDialog(this, title, onCancel, cancelText ?? "Cancel");
            if (show)
            {
                progress.Show();
            }

            return progress;
        }

        /// <summary>The one shared loading indicator: a new title replaces the one shown.</summary>
        public virtual void ShowLoading(string title = null, MaskType? maskType = null)
        {
            lock (_loadingLock)
            {
                _loading?.Dispose();
                _loading = Loading(title, null, null, true, maskType);
            }
        }

        public virtual void HideLoading()
        {
            lock (_loadingLock)
            {
                _loading?.Dispose();
                _loading = null;
            }
        }

        /// <summary>A loading indicator on the device's screen; disposing it takes it off.</summary>
        protected class ProgressDialog : IProgressDialog
        {
            readonly UserDialogsImpl _owner;
            readonly Action _onCancel;
            readonly string _cancelText;
            IDisposable _shown;

            public ProgressDialog(UserDialogsImpl owner, string title, Action onCancel, string cancelText)
            {
                _owner = owner;
                Title = title;
                _onCancel = onCancel;
                _cancelText = cancelText;
            }

            public string Title { get; }

            public bool IsShowing => _shown != null;

            public void Show()
            {
                if (_shown != null)
                {
                    return;
                }

                var buttons = _onCancel != null ? new[] { _cancelText } : Array.Empty<string>();
                // Only a cancelable indicator has a button or can be dismissed: either way it is cancelled.
                _shown = _owner.Show("loading", Title, null, buttons, _onCancel != null, this, null, index =>
                {
                    _shown = null;
                    _onCancel?.Invoke();
                });
            }

            public void Hide()
            {
                var shown = _shown;
                _shown = null;
                shown?.Dispose();
            }

            public void Dispose() => Hide();
        }

        #endregion

        #region Toast

        public virtual IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            var config = new ToastConfig(title);
            if (dismissTimer.HasValue)
            {
                config.Duration = dismissTimer.Value;
            }

            return Toast(config);
        }

        /// <summary>The message on the screen for the config's duration (the dialog's Source is the config).</summary>
        public virtual IDisposable Toast(ToastConfig cfg)
        {
            var dialog = new DeviceDialog("toast", cfg.Message, null, Array.Empty<string>(), null) { Cancelable = false, Source = cfg };
            Device.ShowDialog(dialog);
            MainLoop.Main.PostDelayed(dialog.Close, cfg.Duration, keepsBusy: false);
            return new Closer(dialog.Close);
        }

        #endregion

        #region Showing

        /// <summary>
        /// Puts a dialog on the device's screen. onChoice runs on the main thread with the index of the
        /// button chosen, or Dismissed when the dialog was closed without a choice (back, when cancelable).
        /// Disposing the result takes the dialog off without a callback.
        /// </summary>
        protected virtual IDisposable Show(string kind, string title, string message, IReadOnlyList<string> buttons, bool cancelable, object source,
            Action<DeviceDialog> configure, Action<int> onChoice)
        {
            var dialog = CreateDialog(kind, title, message, buttons, cancelable, source, configure, (index, text) => onChoice?.Invoke(index));
            Device.ShowDialog(dialog);
            return new Closer(dialog.Close);
        }

        /// <summary>
        /// Puts a dialog on the device's screen and completes with the index of the button chosen (or
        /// Dismissed) and the text of its input. A cancelled token takes the dialog off and cancels the task.
        /// </summary>
        protected virtual Task<(int Index, string Text)> ShowAsync(string kind, string title, string message, IReadOnlyList<string> buttons, bool cancelable,
            object source, Action<DeviceDialog> configure, CancellationToken? cancelToken)
        {
            var tcs = new TaskCompletionSource<(int, string)>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = CreateDialog(kind, title, message, buttons, cancelable, source, configure, (index, text) => tcs.TrySetResult((index, text)));
            if (cancelToken.HasValue && cancelToken.Value.CanBeCanceled)
            {
                var registration = cancelToken.Value.Register(() =>
                {
                    dialog.Close();
                    tcs.TrySetCanceled(cancelToken.Value);
                });
                tcs.Task.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            }

            Device.ShowDialog(dialog);
            return tcs.Task;
        }

        DeviceDialog CreateDialog(string kind, string title, string message, IReadOnlyList<string> buttons, bool cancelable, object source,
            Action<DeviceDialog> configure, Action<int, string> onAnswer)
        {
            DeviceDialog dialog = null;
            dialog = new DeviceDialog(kind, title, message, buttons, onAnswer, () => onAnswer(Dismissed, dialog.InputText))
            {
                Cancelable = cancelable,
                Source = source
            };
            configure?.Invoke(dialog);
            return dialog;
        }

        sealed class Closer : IDisposable
        {
            Action _close;

            public Closer(Action close)
            {
                _close = close;
            }

            public void Dispose() => Interlocked.Exchange(ref _close, null)?.Invoke();
        }

        #endregion
    }
}
