/*
 * Extends the MvvmCross Forms page presenter so that view models whose views derive from
 * Rg.Plugins.Popup PopupPage are shown and closed as popups. A popup attribute type is registered
 * with show and close actions. Views without an explicit attribute that subclass PopupPage get
 * that attribute by default. Showing creates the page through the base presenter and pushes it
 * onto the popup stack through MainPage's navigation. Closing pops either a page inside the top
 * modal navigation page or the topmost popup.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Forms.Presenters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ValriVio.UI
{
    [Preserve(AllMembers = true)]
    public class ExtendedMvxFormsPagePresenter : MvxFormsPagePresenter
    {
        public ExtendedMvxFormsPagePresenter(IMvxFormsViewPresenter platformPresenter) : base(platformPresenter)
        {
        }

        public override void RegisterAttributeTypes()
        {
            // The base registrations must be added first; the popup entry is appended to the same
            // dictionary afterwards.
            base.RegisterAttributeTypes();

            AttributeTypesToActionsDictionary.Add(
                typeof(MvxPopupPagePresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (view, attribute, request) => ShowPopupPageAsync(view, (MvxPopupPagePresentationAttribute)attribute, request),
                    CloseAction = (viewModel, attribute) => ClosePopupPageAsync(viewModel, (MvxPopupPagePresentationAttribute)attribute)
                }
            );
        }

        public override MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType)
        {
            // Applies only when no presentation attribute was found on the view; any other view
            // type falls through to the default base behaviour.
            if (viewType.GetTypeInfo().IsSubclassOf(typeof(PopupPage)))
            {
                var log = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger<MvxBasePresentationAttribute>();
                log.LogTrace("PresentationAttribute not found for " + viewModelType.Name + ". Assuming ContentPage presentation");
                return new MvxPopupPagePresentationAttribute
                {
                    ViewType = viewType,
                    ViewModelType = viewModelType
                };
            }
            return base.CreatePresentationAttribute(viewModelType, viewType);
        }

        private async Task<bool> ShowPopupPageAsync(Type view, MvxPopupPagePresentationAttribute attribute, MvxViewModelRequest request)
        {
            try
            {
                // The base presenter builds the page and binds it to the requested view model
                // before it is pushed.
                Page page = await CloseAndCreatePage(view, request, attribute, false, true, true);

                // Popups are pushed through MainPage.Navigation, so when the app has no main page
                // yet, a placeholder NavigationPage holding an empty ContentPage is installed
                // first.
                if (FormsApplication.MainPage == null)
                    FormsApplication.MainPage = new NavigationPage(new ContentPage { Title = "ContentPage" });

                var popupPage = page as PopupPage;
                // A created page that is not a PopupPage is not pushed, but the method still
                // reports success.
                if (popupPage != null)
                    await FormsApplication.MainPage.Navigation.PushPopupAsync(popupPage, attribute.Animated);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private async Task<bool> ClosePopupPageAsync(IMvxViewModel viewModel, MvxPopupPagePresentationAttribute attribute)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            // When the top modal is a NavigationPage holding more than one page, the close pops a
            // page inside it instead of touching the popup stack.
            var modalPage = FormsApplication.MainPage.Navigation.ModalStack.LastOrDefault() as NavigationPage;
            if (modalPage != null && modalPage.Navigation.NavigationStack.Count > 1)
            {
                await modalPage.Navigation.PopAsync();
            }
            else
            {
                // Pops the topmost popup, whichever view model it belongs to; with an empty popup
                // stack nothing is popped, and true is still returned.
                if (PopupNavigation.Instance.PopupStack.Any())
                    await FormsApplication.MainPage.Navigation.PopPopupAsync(attribute.Animated);
            }
            return true;
        }
    }
}
