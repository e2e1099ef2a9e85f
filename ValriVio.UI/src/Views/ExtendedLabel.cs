/*
 * Adds bindable properties to Label: a command and parameter for a single tap, another pair for a
 * double tap, and a FixAndroidShift flag that defaults to false. The class only stores these
 * values. No gesture is attached and no command is run here, so whatever reads the properties
 * decides when TapCommand and DoubleTapCommand execute and with which parameter.
 */
using MvvmCross;
using MvvmCross.Forms.Views;
using MvvmCross.Views;
using System.Windows.Input;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class ExtendedLabel : Label
    {
        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }

        public object TapCommandParameter
        {
            get { return GetValue(TapCommandParameterProperty); }
            set { SetValue(TapCommandParameterProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so a label with no bound command has nothing to run on a tap.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
          BindableProperty.Create(propertyName: nameof(TapCommand),
                                returnType: typeof(ICommand),
                                declaringType: typeof(ExtendedLabel),
                                defaultValue: default(ICommand));

        /// <summary>
        /// No default value is given, so the parameter stays null unless it is bound or set.
        /// </summary>
        public static readonly BindableProperty TapCommandParameterProperty =
        BindableProperty.Create(propertyName: nameof(TapCommandParameter),
                              returnType: typeof(object),
                              declaringType: typeof(ExtendedLabel));

        public ICommand DoubleTapCommand
        {
            get { return (ICommand)GetValue(DoubleTapCommandProperty); }
            set { SetValue(DoubleTapCommandProperty, value); }
        }

        public object DoubleTapCommandParameter
        {
            get { return GetValue(DoubleTapCommandParameterProperty); }
            set { SetValue(DoubleTapCommandParameterProperty, value); }
        }

        public static readonly BindableProperty DoubleTapCommandProperty =
      BindableProperty.Create(propertyName: nameof(DoubleTapCommand),
                            returnType: typeof(ICommand),
                            declaringType: typeof(ExtendedLabel),
                            defaultValue: default(ICommand));

        /// <summary>
        /// Like TapCommandParameterProperty, this is null unless bound or set, and it is held apart
        /// from the single-tap parameter.
        /// </summary>
        public static readonly BindableProperty DoubleTapCommandParameterProperty =
        BindableProperty.Create(propertyName: nameof(DoubleTapCommandParameter),
                              returnType: typeof(object),
                              declaringType: typeof(ExtendedLabel));

        public bool FixAndroidShift
        {
            get { return (bool)GetValue(FixAndroidShiftProperty); }
            set { SetValue(FixAndroidShiftProperty, value); }
        }

        public static readonly BindableProperty FixAndroidShiftProperty =
        BindableProperty.Create(propertyName: nameof(FixAndroidShift),
                              returnType: typeof(bool),
                              declaringType: typeof(ExtendedLabel),
                              defaultValue: false);
    }
}
