// Stand-in for Rg.Plugins.Popup: the INavigation extensions, written from the app's calls
// (MainPage.Navigation.PushPopupAsync(page, animated) and PopPopupAsync(animated)).
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        /// <summary>Pushes the popup onto PopupNavigation.Instance's stack.</summary>
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        /// <summary>Removes the top popup of PopupNavigation.Instance's stack.</summary>
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
