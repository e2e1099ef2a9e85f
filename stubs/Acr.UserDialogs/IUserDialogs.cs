// Stand-in for Acr.UserDialogs: the dialog service interface, written from the app's calls.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Shows alerts, confirms, prompts, action sheets, toasts and loading indicators. The
    /// returned tasks complete with the user's answer.
    /// </summary>
    public interface IUserDialogs
    {
        /// <summary>Shows an alert; disposing the handle dismisses it.</summary>
        IDisposable Alert(string message, string title = null, string okText = null);

        /// <summary>Shows an alert and completes when it is dismissed.</summary>
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);

        /// <summary>
        /// Shows a list of choices and completes with the text of the chosen button, the cancel
        /// text when cancelled, or the destructive text.
        /// </summary>
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);

        /// <summary>Completes with true for OK, false for cancel.</summary>
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        /// <summary>Completes with true for OK, false for cancel.</summary>
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        /// <summary>Asks for a line of text.</summary>
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);

        /// <summary>
        /// Shows a loading indicator until the returned dialog is disposed. With
        /// <paramref name="onCancel"/> the indicator offers a cancel button.
        /// </summary>
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);

        /// <summary>Shows the shared loading indicator until <see cref="HideLoading"/>.</summary>
        void ShowLoading(string title = null, MaskType? maskType = null);

        /// <summary>Hides the indicator shown by <see cref="ShowLoading"/>.</summary>
        void HideLoading();

        /// <summary>Shows a short message; disposing the handle dismisses it early.</summary>
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);

        /// <summary>Shows a short message; disposing the handle dismisses it early.</summary>
        IDisposable Toast(ToastConfig cfg);
    }

    /// <summary>A loading indicator; disposing it hides it.</summary>
    public interface IProgressDialog : IDisposable
    {
    }
}
