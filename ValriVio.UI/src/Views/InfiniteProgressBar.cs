/*
 * A progress bar that, while IsRunning is true, shows itself and sweeps Progress back and forth on
 * a timer, and hides again when stopped. Starting and stopping go through the IsRunning change
 * callback or through WakeUp and Sleep. The _animated flag blocks a second start and also tells
 * the running timer callback to end.
 */
using System;
using MvvmCross;
using Xamarin.Forms;

namespace ValriVio.UI.Views
{
    [Preserve(AllMembers = true)]
    public class InfiniteProgressBar : ProgressBar
    {
        private bool _animated;

        /// <summary>
        /// Defaults to true, so the StartAnimation call in the constructor begins animating right
        /// away.
        /// </summary>
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create("IsRunning",
            typeof(bool), typeof(InfiniteProgressBar), true, BindingMode.TwoWay, null, OnIsRunningChanged);

        public bool IsRunning
        {
            get => (bool) GetValue(IsRunningProperty);
            set => SetValue(IsRunningProperty, value);
        }

        public InfiniteProgressBar()
        {
            BackgroundColor = (Color) Application.Current.Resources["ColorPrimary"];
            ProgressColor = Device.RuntimePlatform == "iOS" ? Color.FromHex("#c9fe9e") : Color.FromHex("#7bcbc4");
            Progress = 0;
            IsVisible = false;
            StartAnimation();
        }

        public void WakeUp()
        {
            StartAnimation();
        }

        public void Sleep()
        {
            StopAnimation();
        }

        private void StartAnimation()
        {
            if (!IsRunning)
                return;

            if (_animated)
                return;

            _animated = true;
            Progress = 0;
            IsVisible = true;

            // The counter steps through 0–79 as one sine period of 80 ticks at 16.6 ms, about 1.3
            // s per cycle.
            short counter = 45;
            Device.StartTimer(TimeSpan.FromMilliseconds(16.6), () =>
            {
                if (_animated)
                {
                    if (counter == 80)
                        counter = 0;

                    // Maps the sine into the range 0–1: a counter of 20 gives 1, 60 gives 0, and
                    // the starting value 45 gives about 0.31.
                    Progress = Math.Sin(2 * Math.PI * (counter / (double) 80)) / 2 + 0.5;

                    counter++;
                    return true;
                }

                // Returning false ends the Device timer once StopAnimation has cleared the flag.
                return false;
            });
        }

        private void StopAnimation()
        {
            if (!_animated)
                return;

            _animated = false;
            IsVisible = false;
        }

        private static void OnIsRunningChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is InfiniteProgressBar bar)
            {
                if ((bool) newvalue)
                    bar.StartAnimation();
                else
                    bar.StopAnimation();
            }
        }
    }
}
