// Stand-in for Telerik UI for Xamarin: a list view command that runs a bound ICommand, written from the
// app's calls (ListViewUserCommand { Id = CommandId.PullToRefreshRequested } with CommandProperty bound
// to the view model's RefreshCommand).
using System.Windows.Input;
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView.Commands
{
    /// <summary>Runs Command when the list view raises the action named by Id.</summary>
    public class ListViewUserCommand : ListViewCommand
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ListViewUserCommand));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public override bool CanExecute(object parameter) => Command?.CanExecute(parameter) ?? false;

        public override void Execute(object parameter) => Command?.Execute(parameter);
    }
}
