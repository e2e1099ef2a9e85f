// Stand-in for Telerik UI for Xamarin: the base of the commands a list view runs on its gestures,
// written from the app's calls (RadListView.Commands.Add(new ListViewUserCommand { Id = ... })).
using Xamarin.Forms;

namespace Telerik.XamarinForms.DataControls.ListView.Commands
{
    /// <summary>
    /// A command the list view runs when the action named by Id happens. It is a BindableObject and
    /// gets the list view's binding context.
    /// </summary>
    public abstract class ListViewCommand : BindableObject
    {
        public CommandId Id { get; set; }

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);
    }
}
