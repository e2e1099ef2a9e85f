/*
 * Hosts the password-restore screen for RestorePasswordViewModel, presented inside a navigation
 * page. Each size allocation recomputes the form grid's width, and a completion event runs the
 * view model's restore command.
 */
using System;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ValriVio.Core.ViewModels.UserAuth;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.UserAuth
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class RestorePasswordPage : MvxContentPage<RestorePasswordViewModel>
    {
        public RestorePasswordPage()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Leaves 24 units of margin but caps the form at 320, e.g. width 300 gives 276 and
            // width 400 gives 320.
            gridLoginForm.WidthRequest = Math.Min(width - 24, 320);

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Runs RestoreCommand with a null parameter and ignores the sender and event arguments.
        /// </summary>
        private void Handle_Completed(object sender, EventArgs e)
            => ViewModel.RestoreCommand.Execute(null);
    }
}
