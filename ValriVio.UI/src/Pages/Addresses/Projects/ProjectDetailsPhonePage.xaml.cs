/*
 * Code-behind for an MvvmCross Forms page bound to ProjectDetailsViewModel. The presentation
 * attribute shows it as the master-detail Detail wrapped in a NavigationPage, and
 * InitializeComponent builds its compiled XAML controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.Forms.Presenters.Attributes;
using ValriVio.Core.ViewModels.Addresses.Projects;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    [MvxMasterDetailPagePresentation(MasterDetailPosition.Detail, Position = MasterDetailPosition.Detail, WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class ProjectDetailsPhonePage : MvxContentPage<ProjectDetailsViewModel>
    {
        public ProjectDetailsPhonePage()
        {
            InitializeComponent();
        }
    }
}
