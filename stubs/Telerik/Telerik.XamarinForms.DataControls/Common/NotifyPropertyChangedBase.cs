// Stand-in for Telerik UI for Xamarin: the property-change base of the data view's group objects,
// written from the app's calls (the app opens the Telerik.XamarinForms.Common namespace and binds group
// headers to IsExpanded, which must notify).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Telerik.XamarinForms.Common
{
    /// <summary>Raises PropertyChanged for its subclasses.</summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
