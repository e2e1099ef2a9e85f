/*
 * Login page that fits the form to the screen width, adds a support-session toolbar button when
 * the view model allows it, and commits saved credentials to the password autofill adapter once
 * the view model reports a successful login.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValriVio.Core.ViewModels.UserAuth;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using System.ComponentModel;
using MvvmCross;
using Seldenor.PasswordAutofill.Core;

namespace ValriVio.UI.Pages.UserAuth
{ 
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[MvxContentPagePresentation(WrapInNavigationPage = true, NoHistory = true)]
	[Preserve(AllMembers = true)]
	public partial class LoginPage : MvxContentPage<LoginViewModel>
	{
		#region ---------- Fields ----------

		/// <summary>
		/// Resolved once in the constructor from the MvvmCross container and only used after login
		/// succeeds.
		/// </summary>
		private readonly IPasswordAutofillAdapter _autofillAdapter;

		#endregion

		#region ---------- Initialization ----------

		public LoginPage()
		{
			InitializeComponent();
			_autofillAdapter = Mvx.IoCProvider.Resolve<IPasswordAutofillAdapter>();
		}

		#endregion

		#region ---------- Overrides ----------

		protected override void OnSizeAllocated(double width, double height)
		{
			// Keeps a 24-unit margin but caps the form at 320; for example, width 400 gives 320
			// and width 300 gives 276.
			gridLoginForm.WidthRequest = Math.Min(width - 24, 320);

			base.OnSizeAllocated(width, height);
		}

		protected override void OnViewModelSet()
		{
			base.OnViewModelSet();

			// Checked once, when the view model is attached, so later changes to this flag add no
			// button.
			if (ViewModel.IsSupportSessionAvailable)
			{
				var toolbarItem = new ToolbarItem()
				{
					IconImageSource = (ImageSource)Application.Current.Resources["ToolbarIconHeadset"],
				};
				// The indexer path binds the text to a localized resource entry on the binding
				// context.
				toolbarItem.SetBinding(MenuItem.TextProperty, new Binding("Resources[ZohoAssistToolbarStartSupportSession]"));
				toolbarItem.SetBinding(MenuItem.CommandProperty, nameof(LoginViewModel.StartSupportSessionCommand));
				ToolbarItems.Add(toolbarItem);
			}

			ViewModel.PropertyChanged += OnViewModelPropertyChanged;
		}

		#endregion

		void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Commits only when the login flag is raised and is true, so a logout notification
			// does nothing.
			if (e.PropertyName == nameof(LoginViewModel.IsLoggedIn) && ViewModel.IsLoggedIn)
				_autofillAdapter.Commit();
		}

		#region ---------- Methods ----------

		/// <summary>
		/// Moves the cursor from the login entry to the password entry when entry is finished.
		/// </summary>
		public void Handle_LoginCompleted(object sender, EventArgs e) =>
			entryPassword.Focus();

		/// <summary>
		/// Finishing the password entry runs the login command directly, with no command parameter.
		/// </summary>
		void Handle_PasswordCompleted(object sender, EventArgs e) =>
			ViewModel.LogInCommand.Execute(null);

		#endregion
	}
}
