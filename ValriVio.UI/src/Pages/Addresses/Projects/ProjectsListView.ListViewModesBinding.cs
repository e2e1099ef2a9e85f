/*
 * Builds the projects list view and links its listViewModesSetter to
 * ProjectsListViewModel.ListViewModesSetter through a two-way MvvmCross binding, set up once in
 * the constructor after the XAML is loaded.
 */
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using ValriVio.Shared.Helpers;
using ValriVio.ViewModels.Addresses.Projects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ValriVio.UI.Pages.Addresses.Projects
{
    [Preserve(AllMembers = true), XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectsListView : ContentView
    {
        #region  Funciones
        
        public ProjectsListView()
        {
            // Loads the compiled XAML before any binding is declared.
            InitializeComponent();

            // Subscribo al setter que me setea los modos del listview
            var bindingSet = this.CreateBindingSet<ProjectsListView, ProjectsListViewModel>();
            // TwoWay carries changes from the view model to the view and back.
            bindingSet.Bind(this).For(v => v.listViewModesSetter).To(vm => vm.ListViewModesSetter).TwoWay();
            // The binding takes effect only once Apply runs.
            bindingSet.Apply();
        }
        #endregion
    }
}
