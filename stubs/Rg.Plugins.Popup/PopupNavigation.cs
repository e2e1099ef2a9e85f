// Stand-in for Rg.Plugins.Popup: the popup stack, written from the app's calls
// (PopupNavigation.Instance.PopupStack; PushPopupAsync/PopPopupAsync on INavigation).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// Keeps the popups shown. A pushed popup is parented to the application and gets Appearing; a
    /// removed one gets Disappearing and loses that parent. The page below a popup stays shown and gets
    /// neither.
    /// </summary>
    public class PopupNavigation : IPopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> LazyInstance =
            new Lazy<IPopupNavigation>(() => new PopupNavigation());

        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public static IPopupNavigation Instance => LazyInstance.Value;

        /// <summary>A copy taken when read, so it can be enumerated while popups come and go.</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_stack)
                    return new ReadOnlyCollection<PopupPage>(_stack.ToArray());
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has already been pushed as a popup.");
                _stack.Add(page);
            }

            if (page.Parent == null && Application.Current != null)
                page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_stack)
            {
                if (_stack.Count == 0)
                    throw new IndexOutOfRangeException("There is no popup to pop.");
                page = _stack[_stack.Count - 1];
            }
            return RemovePageAsync(page, animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page is not in the popup stack.");
            }

            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
