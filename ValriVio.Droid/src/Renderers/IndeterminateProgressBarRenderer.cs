/*
 * Shows an indeterminate horizontal progress bar whose running state and colour follow the shared
 * IndeterminateProgressBar element. On the first element, the renderer builds a ProgressBar
 * itself, wraps it in two FrameLayouts, sets the outer frame as Control and keeps the inner bar in
 * _progressBar. Colour and running state are then applied before the base handler runs. Later
 * changes to IsRunning or Color update the bar through the same two methods.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValriVio.Droid.Helpers;
using ValriVio.UI.Views;
using ProgressBar = Android.Widget.ProgressBar;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ValriVio.UI.Views.IndeterminateProgressBar), typeof(ValriVio.Droid.Renderers.IndeterminateProgressBarRenderer))]

namespace ValriVio.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class IndeterminateProgressBarRenderer : ViewRenderer<IndeterminateProgressBar, Android.Views.View>
    {
        /// <summary>
        /// The actual bar; Control is the outer frame, so bar properties must be set through this
        /// field.
        /// </summary>
        private ProgressBar _progressBar;

        // Because Xamarin.Forms implements ProgressBar (https://github.com/xamarin/Xamarin.Forms/pull/6428) we need this nativecontrol
        private ProgressBar NativeControl => _progressBar;

        public IndeterminateProgressBarRenderer( Context context ) : base(context)
        {
        }

        protected override Android.Views.View CreateNativeControl()
        {
            // OnElementChanged calls this and casts the result to ProgressBar, so it must keep
            // returning one.
            return new ProgressBar(Context, null, Android.Resource.Attribute.ProgressBarStyleHorizontal);
        }

        protected override void OnElementChanged( ElementChangedEventArgs<IndeterminateProgressBar> e )
        {
            if(e.NewElement != null)
            {
                if(Control == null)
                {
                    // The following code is required in order to give the ProgressBar some height the only way I know how 
                    // But you might be able to achieve it with LayoutParameters too
                    int height = (int)AndroidExtensions.DpToPx(4, Context);
                    
                    _progressBar = (ProgressBar)CreateNativeControl();
                    // The bar is laid out four times as tall as its parent layout and centred in
                    // it; for example, if DpToPx returns 8, the bar is 32 pixels tall inside an
                    // 8-pixel layout.
                    _progressBar.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height * 4) { Gravity = GravityFlags.Center };

                    FrameLayout layout = new FrameLayout(Context) { LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, height) };
                    layout.AddView(_progressBar);

                    FrameLayout frame = new FrameLayout(Context);
                    frame.AddView(layout);

                    SetNativeControl(frame);
                }

                UpdateColor();
                UpdateIndeterminateStatus();
            }

            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if(e.PropertyName == IndeterminateProgressBar.IsRunningProperty.PropertyName)
            {
                UpdateColor();
                UpdateIndeterminateStatus();
                return;
            }

            if(e.PropertyName == IndeterminateProgressBar.ColorProperty.PropertyName)
            {
                UpdateColor();
                return;
            }

            base.OnElementPropertyChanged(sender, e);
        }

        private void UpdateColor()
        {
            // Where tint lists are supported, the indeterminate and progress-background tints both
            // take the element's colour and the outer frame is tinted white; otherwise a colour
            // filter is applied to the indeterminate drawable.
            if(ApiHelper.HasProgressBarIndeterminateTintList)
            {
                NativeControl.IndeterminateTintList = ColorStateList.ValueOf(Element.Color.ToAndroid());
                NativeControl.ProgressBackgroundTintList = ColorStateList.ValueOf(Element.Color.ToAndroid());
                Control.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.ParseColor("#FFFFFF"));
            }
            else
            {
                NativeControl.IndeterminateDrawable.SetSrcInColorFilter(Element.Color.ToAndroid());
            }
        }

        private void UpdateIndeterminateStatus()
        {
            // IsRunning maps directly onto the bar's Indeterminate flag.
            NativeControl.Indeterminate = Element.IsRunning;
        }
    }
}
