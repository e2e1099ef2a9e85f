using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Seldenor.CheckBox.Core
{
    /// <summary>
    /// A box the user ticks or clears; drawn by the platform renderer, which writes the user's
    /// choice back into IsToggled.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CheckBox : View
    {
        /// <summary>
        /// Two-way by default, so a binding gets the user's choice back without naming a mode.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay);

        /// <summary>
        /// Whether the box is ticked.
        /// </summary>
        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }
    }
}
