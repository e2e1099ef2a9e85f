using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Views;
using ValriVio.UI.ViewModels.Addresses.Projects;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class ProjectsListView : ContentView
    {
    }
}
