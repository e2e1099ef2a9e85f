// Stand-in for MvvmCross.Forms: the presenters (MvvmCross.Forms.Presenters), written from the app's calls.
// MvxFormsPagePresenter places Forms pages by their presentation attributes: the root (Application.MainPage),
// the master/detail page's flyout and detail, pages pushed on the current NavigationPage, and modal pages.
// A platform presenter (IMvxFormsViewPresenter; MvxFormsViewPresenter is the shared base) owns the Forms
// application and hands every request to its page presenter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Xamarin.Forms;

namespace MvvmCross.Forms.Presenters
{
    /// <summary>The platform's presenter: owns the Forms application and the page presenter. Before a
    /// page is placed, the page presenter asks it to close the platform's own (non-Forms) views and to show
    /// the platform host that displays the Forms pages.</summary>
    public interface IMvxFormsViewPresenter : IMvxViewPresenter
    {
        Application FormsApplication { get; set; }

        IMvxFormsPagePresenter FormsPagePresenter { get; set; }

        /// <summary>Brings up the platform view that shows the Forms pages (Android: the Forms activity).</summary>
        Task<bool> ShowPlatformHost(Type hostViewModel = null);

        /// <summary>Closes the platform views shown above the Forms host.</summary>
        Task<bool> ClosePlatformViews();
    }

    public interface IMvxFormsPagePresenter : IMvxAttributeViewPresenter
    {
        Application FormsApplication { get; set; }

        IMvxFormsViewPresenter PlatformFormsPresenter { get; set; }
    }

    /// <summary>Platform-neutral platform presenter: shows, closes and changes presentation through its
    /// page presenter, and has no platform views of its own. Platform presenters derive from it and
    /// override ShowPlatformHost and ClosePlatformViews.</summary>
    public class MvxFormsViewPresenter : MvxViewPresenter, IMvxFormsViewPresenter
    {
        private IMvxFormsPagePresenter _formsPagePresenter;

        public MvxFormsViewPresenter(Application formsApplication)
        {
            FormsApplication = formsApplication;
        }

        public virtual Application FormsApplication { get; set; }

        /// <summary>Created on first use (CreateFormsPagePresenter).</summary>
        public virtual IMvxFormsPagePresenter FormsPagePresenter
        {
            get => _formsPagePresenter ??= CreateFormsPagePresenter();
            set => _formsPagePresenter = value;
        }

        protected virtual IMvxFormsPagePresenter CreateFormsPagePresenter() => new MvxFormsPagePresenter(this);

        public override Task<bool> Show(MvxViewModelRequest request) => FormsPagePresenter.Show(request);

        public override Task<bool> Close(IMvxViewModel viewModel) => FormsPagePresenter.Close(viewModel);

        /// <summary>Hints (a close among them) are handled by the page presenter.</summary>
        public override Task<bool> ChangePresentation(MvxPresentationHint hint) => FormsPagePresenter.ChangePresentation(hint);

        public new void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
            => FormsPagePresenter.AddPresentationHintHandler(action);

        public virtual Task<bool> ShowPlatformHost(Type hostViewModel = null) => Task.FromResult(true);

        public virtual Task<bool> ClosePlatformViews() => Task.FromResult(true);
    }

    /// <summary>
    /// Places Forms pages by their presentation attribute (a view without one gets CreatePresentationAttribute's):
    /// <list type="bullet">
    /// <item>MvxContentPagePresentation: pushed on the top modal if that is a NavigationPage, else on the
    /// current NavigationPage (the detail's inside a master/detail page, or MainPage); with NoHistory, or when
    /// there is nowhere to push, it becomes MainPage (in a new NavigationPage when WrapInNavigationPage).</item>
    /// <item>MvxMasterDetailPagePresentation: Root sets MainPage to the master/detail page; Master sets its
    /// Flyout; Detail pushes on the detail's NavigationPage, or with NoHistory (or when the detail is no
    /// NavigationPage) sets Detail to the page, in a new NavigationPage when WrapInNavigationPage.</item>
    /// <item>MvxModalPresentation: pushed on the modal stack, in a new NavigationPage when
    /// WrapInNavigationPage; NoHistory closes the other modal pages first.</item>
    /// </list>
    /// Showing anything but a modal (or a page pushed inside a modal) closes the modal pages first. A page
    /// is created from the view type with the request's view model as its BindingContext. Close finds the
    /// page of a view model on the modal stack or in a navigation stack and removes it. Every page this
    /// presenter created gets ViewDestroy on its view model when it leaves the screen for good (replaced,
    /// removed, or popped, by the presenter or by the user's back).
    /// </summary>
    public class MvxFormsPagePresenter : MvxAttributeViewPresenter, IMvxFormsPagePresenter
    {
        private readonly ConditionalWeakTable<Page, IMvxViewModel> _createdPages = new ConditionalWeakTable<Page, IMvxViewModel>();
        private readonly ConditionalWeakTable<NavigationPage, object> _watchedNavigationPages = new ConditionalWeakTable<NavigationPage, object>();
        private Application _formsApplication;
        private Application _watchedApplication;
        private ILogger _log;

        public MvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter)
        {
            PlatformFormsPresenter = platformPresenter;
        }

        public virtual IMvxFormsViewPresenter PlatformFormsPresenter { get; set; }

        /// <summary>The platform presenter's application unless one is set here.</summary>
        public virtual Application FormsApplication
        {
            get => _formsApplication ?? PlatformFormsPresenter?.FormsApplication ?? Application.Current;
            set => _formsApplication = value;
        }

        protected ILogger Log => _log ??= MvxLogHost.GetLog<MvxFormsPagePresenter>();

        public override void RegisterAttributeTypes()
        {
            AttributeTypesToActionsDictionary.Add(typeof(MvxPagePresentationAttribute), new MvxPresentationAttributeAction
            {
                ShowAction = (view, attribute, request) => ShowContentPage(view, (MvxPagePresentationAttribute)attribute, request),
                CloseAction = (viewModel, attribute) => ClosePage(viewModel, (MvxPagePresentationAttribute)attribute)
            });
            AttributeTypesToActionsDictionary.Add(typeof(MvxContentPagePresentationAttribute), new MvxPresentationAttributeAction
            {
                ShowAction = (view, attribute, request) => ShowContentPage(view, (MvxContentPagePresentationAttribute)attribute, request),
                CloseAction = (viewModel, attribute) => ClosePage(viewModel, (MvxContentPagePresentationAttribute)attribute)
            });
            AttributeTypesToActionsDictionary.Add(typeof(MvxMasterDetailPagePresentationAttribute), new MvxPresentationAttributeAction
            {
                ShowAction = (view, attribute, request) => ShowMasterDetailPage(view, (MvxMasterDetailPagePresentationAttribute)attribute, request),
                CloseAction = (viewModel, attribute) => ClosePage(viewModel, (MvxMasterDetailPagePresentationAttribute)attribute)
            });
            AttributeTypesToActionsDictionary.Add(typeof(MvxModalPresentationAttribute), new MvxPresentationAttributeAction
            {
                ShowAction = (view, attribute, request) => ShowModal(view, (MvxModalPresentationAttribute)attribute, request),
                CloseAction = (viewModel, attribute) => ClosePage(viewModel, (MvxModalPresentationAttribute)attribute)
            });
        }

        /// <summary>For a view without an attribute: the root of a master/detail for a FlyoutPage, otherwise
        /// a content page (pushed, or the root when nothing is shown yet).</summary>
        public override MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType)
        {
            if (typeof(FlyoutPage).IsAssignableFrom(viewType))
            {
                return new MvxMasterDetailPagePresentationAttribute(MasterDetailPosition.Root)
                {
                    WrapInNavigationPage = false,
                    ViewType = viewType,
                    ViewModelType = viewModelType
                };
            }
            return new MvxContentPagePresentationAttribute
            {
                ViewType = viewType,
                ViewModelType = viewModelType
            };
        }

        public override Task<bool> Show(MvxViewModelRequest request)
        {
            WatchApplication();
            return base.Show(request);
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            WatchApplication();
            return base.Close(viewModel);
        }

        #region Showing

        /// <summary>Closes what the new page needs closed (the modal pages, the platform's own views), brings up
        /// the platform host, and creates the page for the request.</summary>
        protected virtual async Task<Page> CloseAndCreatePage(Type view, MvxViewModelRequest request, MvxPagePresentationAttribute attribute,
            bool closeModal = true, bool closePlatformViews = true, bool showPlatformViews = true)
        {
            if (closeModal)
                await CloseAllModals(attribute?.Animated ?? false);
            if (closePlatformViews && PlatformFormsPresenter != null)
                await PlatformFormsPresenter.ClosePlatformViews();
            if (showPlatformViews && PlatformFormsPresenter != null)
                await PlatformFormsPresenter.ShowPlatformHost();
            return CreatePage(view, request, attribute);
        }

        /// <summary>A new page of the view type whose BindingContext (ViewModel for an Mvx page) is the request's
        /// view model: the loaded instance the navigation service sends, or one loaded here for any other request.</summary>
        protected virtual Page CreatePage(Type viewType, MvxViewModelRequest request, MvxPagePresentationAttribute attribute)
        {
            if (viewType == null)
                throw new ArgumentNullException(nameof(viewType));
            object view;
            try
            {
                view = Activator.CreateInstance(viewType);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            if (!(view is Page page))
                throw new InvalidOperationException($"{viewType.FullName} is not a Forms Page and cannot be presented");

            var viewModel = LoadViewModel(request);
            if (page is IMvxView mvxView)
                mvxView.ViewModel = viewModel;
            else
                page.BindingContext = viewModel;
            if (!string.IsNullOrEmpty(attribute?.Title))
                page.Title = attribute.Title;

            _createdPages.AddOrUpdate(page, viewModel);
            return page;
        }

        protected virtual IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
                return instanceRequest.ViewModelInstance;
            return Mvx.IoCProvider.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
        }

        protected virtual async Task<bool> ShowContentPage(Type view, MvxPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            if (!attribute.NoHistory)
            {
                if (TopModal() is NavigationPage modalNavigation)
                {
                    var pushed = await CloseAndCreatePage(view, request, attribute, closeModal: false);
                    await PushAsync(modalNavigation, pushed, attribute.Animated);
                    return true;
                }
                var navigation = CurrentNavigationPage();
                if (navigation != null)
                {
                    var pushed = await CloseAndCreatePage(view, request, attribute);
                    await PushAsync(navigation, pushed, attribute.Animated);
                    return true;
                }
            }

            var page = await CloseAndCreatePage(view, request, attribute);
            SetMainPage(attribute.WrapInNavigationPage ? WrapInNavigationPage(page) : page);
            return true;
        }

        protected virtual async Task<bool> ShowMasterDetailPage(Type view, MvxMasterDetailPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = await CloseAndCreatePage(view, request, attribute);
            switch (attribute.Position)
            {
                case MasterDetailPosition.Root:
                    if (!(page is FlyoutPage))
                        throw new InvalidOperationException($"{view.FullName} is presented as the master/detail root but is no FlyoutPage");
                    SetMainPage(attribute.WrapInNavigationPage ? WrapInNavigationPage(page) : page);
                    return true;

                case MasterDetailPosition.Master:
                {
                    var host = MasterDetailPage() ?? CreateMasterDetailHost();
                    var flyout = attribute.WrapInNavigationPage ? WrapInNavigationPage(page) : page;
                    // Forms refuses a flyout without a title.
                    flyout.Title ??= string.Empty;
                    var old = host.Flyout;
                    host.Flyout = flyout;
                    if (old != null && !ReferenceEquals(old, flyout))
                        DestroyPage(old);
                    return true;
                }

                default:
                {
                    var host = MasterDetailPage() ?? CreateMasterDetailHost();
                    if (attribute.WrapInNavigationPage && !attribute.NoHistory && host.Detail is NavigationPage detailNavigation)
                    {
                        await PushAsync(detailNavigation, page, attribute.Animated);
                        return true;
                    }
                    var detail = attribute.WrapInNavigationPage ? WrapInNavigationPage(page) : page;
                    var old = host.Detail;
                    host.Detail = detail;
                    if (old != null && !ReferenceEquals(old, detail))
                        DestroyPage(old);
                    return true;
                }
            }
        }

        protected virtual async Task<bool> ShowModal(Type view, MvxModalPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var page = await CloseAndCreatePage(view, request, attribute, closeModal: attribute.NoHistory);
            var modal = attribute.WrapInNavigationPage ? WrapInNavigationPage(page) : page;
            var mainPage = FormsApplication?.MainPage;
            if (mainPage == null)
            {
                SetMainPage(modal);
                return true;
            }
            await mainPage.Navigation.PushModalAsync(modal, attribute.Animated);
            return true;
        }

        /// <summary>A new NavigationPage (exactly that type) with the page as its root and the page's title.</summary>
        protected virtual NavigationPage WrapInNavigationPage(Page page)
        {
            var navigation = new NavigationPage(page);
            if (page.Title != null)
                navigation.Title = page.Title;
            if (page.IconImageSource != null)
                navigation.IconImageSource = page.IconImageSource;
            Watch(navigation);
            return navigation;
        }

        protected virtual void SetMainPage(Page page)
        {
            var application = FormsApplication ?? throw new InvalidOperationException("There is no Forms application to show pages in");
            var old = application.MainPage;
            application.MainPage = page;
            if (old != null && !ReferenceEquals(old, page))
                DestroyPage(old);
        }

        /// <summary>A master/detail page as the root, for a flyout or detail shown before any root.</summary>
        protected virtual FlyoutPage CreateMasterDetailHost()
        {
            var host = new MvxMasterDetailPage
            {
                Flyout = new ContentPage { Title = string.Empty },
                Detail = new ContentPage()
            };
            SetMainPage(host);
            return host;
        }

        protected virtual async Task PushAsync(NavigationPage navigation, Page page, bool animated)
        {
            Watch(navigation);
            await navigation.PushAsync(page, animated);
        }

        #endregion

        #region Finding pages

        /// <summary>MainPage when it is a master/detail page (also as the root of a NavigationPage).</summary>
        protected virtual FlyoutPage MasterDetailPage()
        {
            var mainPage = FormsApplication?.MainPage;
            return mainPage as FlyoutPage ?? (mainPage as NavigationPage)?.RootPage as FlyoutPage;
        }

        /// <summary>Where a content page is pushed: the detail's NavigationPage inside a master/detail page,
        /// otherwise MainPage when it is a NavigationPage; null when there is none.</summary>
        protected virtual NavigationPage CurrentNavigationPage()
        {
            var masterDetail = MasterDetailPage();
            if (masterDetail?.Detail is NavigationPage detailNavigation)
                return detailNavigation;
            return FormsApplication?.MainPage as NavigationPage;
        }

        protected Page TopModal() => FormsApplication?.MainPage?.Navigation.ModalStack.LastOrDefault();

        /// <summary>The navigation pages of the main hierarchy, the detail's first.</summary>
        protected IEnumerable<NavigationPage> MainNavigationPages()
        {
            var mainPage = FormsApplication?.MainPage;
            var masterDetail = MasterDetailPage();
            if (masterDetail?.Detail is NavigationPage detail)
                yield return detail;
            if (masterDetail?.Flyout is NavigationPage flyout)
                yield return flyout;
            if (mainPage is NavigationPage main)
                yield return main;
        }

        /// <summary>The page shows the view model: it was created for it, or (for pages placed by others) its
        /// own BindingContext is the view model, not one inherited from its parent.</summary>
        protected bool IsPageOf(Page page, IMvxViewModel viewModel)
        {
            if (page == null || viewModel == null)
                return false;
            if (_createdPages.TryGetValue(page, out var created))
                return ReferenceEquals(created, viewModel);
            return !(page is NavigationPage)
                && ReferenceEquals(page.BindingContext, viewModel)
                && !ReferenceEquals((page.Parent as BindableObject)?.BindingContext, viewModel);
        }

        #endregion

        #region Closing

        /// <summary>Closes the view model's page: a modal page (with the modal pages above it), or a page on a
        /// navigation stack (popped when on top, removed otherwise). A page that is the root of the main
        /// hierarchy, its flyout or the root of the detail cannot be closed: false.</summary>
        protected virtual async Task<bool> ClosePage(IMvxViewModel viewModel, MvxPagePresentationAttribute attribute)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));
            var mainPage = FormsApplication?.MainPage;
            if (mainPage == null)
                return false;
            var animated = attribute?.Animated ?? true;

            var modals = mainPage.Navigation.ModalStack.ToList();
            for (var i = modals.Count - 1; i >= 0; i--)
            {
                var modal = modals[i];
                var modalNavigation = modal as NavigationPage;
                if (IsPageOf(modal, viewModel) || (modalNavigation != null && IsPageOf(modalNavigation.RootPage, viewModel)))
                {
                    while (mainPage.Navigation.ModalStack.Count > i)
                        DestroyPage(await mainPage.Navigation.PopModalAsync(animated));
                    return true;
                }
                if (modalNavigation != null && await TryRemoveFromStack(modalNavigation, viewModel, animated))
                    return true;
            }

            foreach (var navigation in MainNavigationPages().ToList())
            {
                if (await TryRemoveFromStack(navigation, viewModel, animated))
                    return true;
            }

            Log.LogWarning("No closable page shows {ViewModel}", viewModel.GetType().Name);
            return false;
        }

        /// <summary>Removes the view model's page from the stack unless it is the stack's root.</summary>
        protected virtual async Task<bool> TryRemoveFromStack(NavigationPage navigation, IMvxViewModel viewModel, bool animated)
        {
            var stack = navigation.Navigation.NavigationStack;
            var page = stack.LastOrDefault(p => IsPageOf(p, viewModel));
            if (page == null || ReferenceEquals(page, stack.FirstOrDefault()))
                return false;
            Watch(navigation);
            if (ReferenceEquals(page, navigation.CurrentPage))
                await navigation.PopAsync(animated);
            else
                navigation.Navigation.RemovePage(page);
            DestroyPage(page);
            return true;
        }

        protected virtual async Task CloseAllModals(bool animated)
        {
            var mainPage = FormsApplication?.MainPage;
            if (mainPage == null)
                return;
            while (mainPage.Navigation.ModalStack.Count > 0)
                DestroyPage(await mainPage.Navigation.PopModalAsync(animated));
        }

        /// <summary>The page has left the screen for good: ViewDestroy on the view model of every page in it
        /// that this presenter created (once per page).</summary>
        protected virtual void DestroyPage(Page page)
        {
            if (page == null)
                return;
            switch (page)
            {
                case NavigationPage navigation:
                    foreach (var child in navigation.Navigation.NavigationStack.ToList())
                        DestroyPage(child);
                    break;
                case FlyoutPage masterDetail:
                    DestroyPage(masterDetail.Flyout);
                    DestroyPage(masterDetail.Detail);
                    break;
            }
            if (_createdPages.TryGetValue(page, out var viewModel))
            {
                _createdPages.Remove(page);
                viewModel?.ViewDestroy(true);
            }
        }

        /// <summary>Pages popped from a navigation stack by anyone (the user's back too) are destroyed.</summary>
        protected void Watch(NavigationPage navigation)
        {
            if (navigation == null || _watchedNavigationPages.TryGetValue(navigation, out _))
                return;
            _watchedNavigationPages.Add(navigation, null);
            navigation.Popped += (sender, args) => DestroyPage(args.Page);
            navigation.PoppedToRoot += (sender, args) =>
            {
                if (args is PoppedToRootEventArgs poppedToRoot)
                {
                    foreach (var popped in poppedToRoot.PoppedPages)
                        DestroyPage(popped);
                }
            };
        }

        /// <summary>Modal pages popped by anyone (the user's back too) are destroyed.</summary>
        protected void WatchApplication()
        {
            var application = FormsApplication;
            if (application == null || ReferenceEquals(application, _watchedApplication))
                return;
            _watchedApplication = application;
            application.ModalPopped += (sender, args) => DestroyPage(args.Modal);
        }

        #endregion
    }
}
