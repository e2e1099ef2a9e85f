/*
 * Lets an extended label run a tap command and a double-tap command from native touches, and
 * reapplies text alignment when its text changes. One touch listener object is created when the
 * first element arrives and is installed on the TextView. Its Tap and DoubleTap events are
 * subscribed only while the matching command is set, and two flags track this so a handler is
 * never added twice. Dispose removes the listener and both subscriptions.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValriVio.Droid.Helpers;
using ValriVio.UI.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ValriVio.UI.Views.ExtendedLabel), typeof(ValriVio.Droid.Renderers.ExtendedLabelRenderer))]

namespace ValriVio.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class ExtendedLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Owned by this renderer from the first element until Dispose; both tap events come from
        /// this one object.
        /// </summary>
        private DoubleTapTouchListener _tapListener;
        private bool         _listeningTaps;
        private bool         _listeningDoubleTaps;

        private ExtendedLabel ExtendedElement => (ExtendedLabel)Element;

        public ExtendedLabelRenderer( Context context ) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            
            if (e.OldElement == null && e.NewElement != null)
            {
                Control.Clickable = true;

                _tapListener = new DoubleTapTouchListener(Context);

                // Subscriptions follow the commands already set on the element, so a label created
                // with only a TapCommand does not listen for double taps until DoubleTapCommand is
                // set.
                UpdateTapListener();
                UpdateDoubleTapListener();
                Control.SetOnTouchListener(_tapListener);
            }
        }

        private void UpdateTapListener()
        {
            if(ExtendedElement.TapCommand != null)
            {
                if(!_listeningTaps)
                {
                    _tapListener.Tap += Handle_Tap;
                    _listeningTaps = true;
                }
            }
            else if(_listeningTaps)
            {
                _tapListener.Tap -= Handle_Tap;
                _listeningTaps = false;
            }
        }

        private void UpdateDoubleTapListener()
        {
            if(ExtendedElement.DoubleTapCommand != null)
            {
                if(!_listeningDoubleTaps)
                {
                    _tapListener.DoubleTap += Handle_DoubleTap;
                    _listeningDoubleTaps = true;
                }
            }
            else if(_listeningDoubleTaps)
            {
                _tapListener.DoubleTap -= Handle_DoubleTap;
                _listeningDoubleTaps = false;
            }
        }

        private void Handle_Tap( object sender, EventArgs e )
        {
            ExtendedLabel control = ExtendedElement;
            // Enabled state and CanExecute are checked at tap time, so a disabled label, or a
            // command that refuses its parameter, does nothing.
            if ( control?.IsEnabled == true && control.TapCommand != null && control.TapCommand.CanExecute( control.TapCommandParameter ) ) {
                control.TapCommand.Execute( control.TapCommandParameter );
            }
        }

        private void Handle_DoubleTap( object sender, EventArgs e )
        {
            ExtendedLabel control = ExtendedElement;
            if(control?.IsEnabled == true && control.DoubleTapCommand != null && control.DoubleTapCommand.CanExecute(control.DoubleTapCommandParameter))
            {
                control.DoubleTapCommand.Execute(control.DoubleTapCommandParameter);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == Label.TextProperty.PropertyName)
            {
                // The base renderer applies the new text first; the gravity is then set again from
                // both alignments and a layout is requested.
                base.OnElementPropertyChanged(sender, e);
                UpdateGravity();
            }
            else if(e.PropertyName == ExtendedLabel.TapCommandProperty.PropertyName)
            {
                // Command changes only add or remove the event subscription and are not passed to
                // the base renderer.
                UpdateTapListener();
            }
            else if(e.PropertyName == ExtendedLabel.DoubleTapCommandProperty.PropertyName)
            {
                UpdateDoubleTapListener();
            }
            else
            {
                base.OnElementPropertyChanged(sender, e);
            }
        }

        private void UpdateGravity()
        {
           // The horizontal and vertical gravity flags are combined with a bitwise OR into one
           // Gravity value.
           Control.Gravity = Element.HorizontalTextAlignment.ToHorizontalGravityFlags() | Element.VerticalTextAlignment.ToVerticalGravityFlags();
           RequestLayout();
        }

        protected override void Dispose( bool disposing )
        {
            // Only explicit disposal unhooks the listener; both events are removed regardless of
            // the two flags.
            if(disposing && _tapListener != null)
            {
                Control.SetOnTouchListener(null);

                _tapListener.Tap -= Handle_Tap;
                _tapListener.DoubleTap -= Handle_DoubleTap;
                _tapListener = null;
            }

            base.Dispose(disposing);
        }

        public override void ChildDrawableStateChanged( global::Android.Views.View child )
        {
            base.ChildDrawableStateChanged(child);
            if(ExtendedElement.FixAndroidShift)
            {
                // When FixAndroidShift is set, each drawable-state change of a child reassigns the
                // current text, so the TextView takes its text again.
                Control.Text = Control.Text;
            }
        }
    }
}
