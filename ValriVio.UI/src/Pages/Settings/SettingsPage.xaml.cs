/*
 * Settings detail page of a master-detail layout, shown without history inside a navigation page.
 * It caps the content grid's width as the page resizes and, once the view model is attached, may
 * add a toolbar button that starts a support session.
 */
namespace ValriVio.UI.Pages.Settings
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using MvvmCross;
    using MvvmCross.Forms.Presenters.Attributes;
    using MvvmCross.Forms.Views;
    using ValriVio.Core.ViewModels.Settings;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, NoHistory = true, WrapInNavigationPage = true)]
    [Preserve(AllMembers = true)]
    public partial class SettingsPage : MvxContentPage<SettingsViewModel>
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Leaves a 24-unit margin but never exceeds 640: a width of 400 gives 376, while a
            // width of 1000 gives 640.
            grid.WidthRequest = Math.Min(width - 24, 640);
            base.OnSizeAllocated(width, height);
        }

        protected override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // Checked only once, when the view model is set, so later changes to this flag neither
            // add nor remove the button.
            if (ViewModel.IsSupportSessionAvailable)
            {
                ToolbarItem toolbarItem = new ToolbarItem()
                {
                    IconImageSource = (ImageSource) Application.Current.Resources["ToolbarIconHeadset"]
                };
                // Both bindings resolve against the page's binding context, supplying the
                // localized label and the command.
                toolbarItem.SetBinding(MenuItem.TextProperty, new Binding("Resources[ZohoAssistToolbarStartSupportSession]"));
                toolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("StartSupportSessionCommand"));
                ToolbarItems.Add(toolbarItem);
            }
        }
    }
}
