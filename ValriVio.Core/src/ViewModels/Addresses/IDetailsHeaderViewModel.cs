/*
 * Defines a bindable header for a details screen: title, first letter, initials background color
 * and base64 picture. It also holds an offline toggle command with its state, and an embedded
 * documents browser with a flag for showing it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;
using ValriVio.Core.ViewModels.Addresses.Documents;
using MvvmCross;
using MvvmCross.Plugin;
using MvvmCross.ViewModels;

namespace ValriVio.Core.ViewModels.Addresses
{
    [Preserve(AllMembers = true)]
    public interface IDetailsHeaderViewModel
        : IMvxViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The explicit public modifiers on these interface members change nothing, since interface
        /// members are public by default.
        /// </summary>
        public string Title { get; }
        public string FirstLetter { get; }
        public Color InitialsBackgroundColor { get; }
        public string PictureBase64 { get; }
        bool IsOfflineEnabled { get; }
        ICommand ToggleOfflineCommand { get; }
        AddressDocumentsBrowserViewModel DocumentsBrowserViewModel { get; }
        bool IsShowDocuments { get; }
    }
}
