/*
 * Makes a toolbar item's visibility bindable by adding the item to or removing it from its parent
 * page's ToolbarItems whenever IsVisible changes.
 */
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
          propertyName: nameof(IsVisible),
          returnType: typeof(bool),
          declaringType: typeof(ExtendedToolbarItem),
          defaultValue: true,
          propertyChanged: OnIsVisibleChanged);

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        public ContentPage ParentPage
        {
            get
            {
                return Parent as ContentPage;
            }
        }

        /// <summary>
        /// Does nothing unless Parent is a ContentPage, so changes made before the item sits on
        /// such a page are not applied. The list update is queued on the main thread, and the
        /// Contains checks turn repeated adds or removes into no-ops. For example, hiding an item
        /// that was already removed leaves the list unchanged.
        /// </summary>
        static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var toolbarItem = bindable as ExtendedToolbarItem;
            var newVisible = (bool)newvalue;
            if (toolbarItem.ParentPage == null) return;

            var items = toolbarItem.ParentPage.ToolbarItems;

            Device.BeginInvokeOnMainThread(() =>
            {
                if (newVisible && !items.Contains(toolbarItem))
                {
                    items.Add(toolbarItem);
                }
                else if (!newVisible && items.Contains(toolbarItem))
                {
                    items.Remove(toolbarItem);
                }
            });
        }

    }
}
