/*
 * A bar view with a bindable Color and an IsRunning flag that drives its visibility: each change
 * of IsRunning copies the new value into IsVisible.
 */
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
	[MvvmCross.Preserve(AllMembers = true)]
	public class IndeterminateProgressBar : View
	{
        /// <summary>
        /// Defaults to true, the same as IsVisible, so a new bar shows without the change callback
        /// having run. The callback fires only on an actual change of value.
        /// </summary>
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(
          propertyName: nameof(IsRunning),
          returnType: typeof(bool),
          declaringType: typeof(IndeterminateProgressBar),
          defaultValue: true,
          propertyChanged: OnIsRunningChanged);

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        public static readonly BindableProperty ColorProperty = BindableProperty.Create(
           propertyName: nameof(Color),
           returnType: typeof(Color),
           declaringType: typeof(IndeterminateProgressBar),
           defaultValue: Color.Default);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// Setting IsRunning to false hides the bar. A value assigned to IsVisible directly stays
        /// in effect until IsRunning next changes.
        /// </summary>
        static void OnIsRunningChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var bar = bindable as IndeterminateProgressBar;
            if (bar != null)
            {
                bar.IsVisible = bar.IsRunning;
            }
        }
    }
}
