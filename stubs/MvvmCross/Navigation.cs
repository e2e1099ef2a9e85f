// Stand-in for MvvmCross: the navigation service (MvvmCross.Navigation), written from the app's calls.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.IoC;
using MvvmCross.Navigation.EventArguments;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation.EventArguments
{
    public interface IMvxNavigateEventArgs
    {
        IMvxViewModel ViewModel { get; }
        bool Cancel { get; set; }
    }
}

namespace MvvmCross.Navigation
{
    /// <summary>
    /// The interface declares no navigation events, unlike MvvmCross, whose navigation service
    /// raises events before and after it navigates, closes and changes presentation.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task<bool> Navigate(MvxViewModelRequest request, IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);
        Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
            where TResult : class;

        Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default);

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
            where TResult : class;
    }

    /// <summary>Loads the view model through the loader, then asks the view dispatcher to show an
    /// MvxViewModelInstanceRequest carrying it. Closing goes to the dispatcher as an
    /// MvxClosePresentationHint.</summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        public MvxNavigationService(IMvxViewModelLoader viewModelLoader, IMvxViewDispatcher viewDispatcher, IMvxIoCProvider iocProvider)
        {
            ViewModelLoader = viewModelLoader;
            ViewDispatcher = viewDispatcher;
            IocProvider = iocProvider;
        }

        protected IMvxViewModelLoader ViewModelLoader { get; }

        protected IMvxViewDispatcher ViewDispatcher { get; }

        protected IMvxIoCProvider IocProvider { get; }

        public virtual Task<bool> Navigate(MvxViewModelRequest request, IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest)
                instanceRequest.ViewModelInstance ??= viewModel;
            else
                request = new MvxViewModelInstanceRequest(viewModel)
                {
                    ParameterValues = request.ParameterValues,
                    PresentationValues = request.PresentationValues
                };
            if (presentationBundle != null)
                request.PresentationValues = presentationBundle.Data;
            cancellationToken.ThrowIfCancellationRequested();
            return ViewDispatcher.ShowViewModel(request);
        }

        public virtual Task<bool> Navigate(Type viewModelType, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModelType);
            var viewModel = ViewModelLoader.LoadViewModel(request, null);
            return Navigate(request, viewModel, presentationBundle, cancellationToken);
        }

        public virtual Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            => Navigate(new MvxViewModelInstanceRequest(viewModel), viewModel, presentationBundle, cancellationToken);

        public virtual Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), presentationBundle, cancellationToken);

        public virtual Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = new MvxViewModelInstanceRequest(typeof(TViewModel));
            var viewModel = ViewModelLoader.LoadViewModel(request, param, null);
            return Navigate(request, viewModel, presentationBundle, cancellationToken);
        }

        /// <summary>Shows the view model, then waits for it to close with a result. A close without a
        /// result (the view destroyed, or the wait cancelled) gives null.</summary>
        public virtual async Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
            where TResult : class
        {
            var request = new MvxViewModelInstanceRequest(typeof(TViewModel));
            var viewModel = (IMvxViewModelResult<TResult>)ViewModelLoader.LoadViewModel(request, param, null);
            var closeCompletionSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            viewModel.CloseCompletionSource = closeCompletionSource;

            using (cancellationToken.Register(() => closeCompletionSource.TrySetCanceled()))
            {
                if (!await Navigate(request, viewModel, presentationBundle, cancellationToken))
                    return null;
                try
                {
                    return await closeCompletionSource.Task as TResult;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
            }
        }

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint, CancellationToken cancellationToken = default)
            => ViewDispatcher.ChangePresentation(hint);

        public virtual Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
            => ViewDispatcher.ChangePresentation(new MvxClosePresentationHint(viewModel));

        /// <summary>The result is handed over before the view closes, so closing (which destroys the view
        /// model's view) cannot cancel the caller's wait first.</summary>
        public virtual Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
            where TResult : class
        {
            viewModel.CloseCompletionSource?.TrySetResult(result);
            return Close((IMvxViewModel)viewModel, cancellationToken);
        }
    }
}
