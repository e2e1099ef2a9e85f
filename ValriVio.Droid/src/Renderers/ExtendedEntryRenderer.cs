/*
 * Extends the Android entry with an optional underline, a clear button drawn at the end of the
 * field, a configurable return key and a request to drop focus. The native listeners and the
 * return key are set up once, on the first element change that has a Control, and only when
 * ApiHelper.HasCompoundDrawablesRelativeWithIntrinsicBounds is true; Dispose removes them. The
 * ForceUnfocusRequested subscription moves from the old element to the new one on each change.
 * Native focus changes are copied into the element through SetIsFocusedProperty.
 */
using System.ComponentModel;
using MvvmCross;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ValriVio.Droid.Helpers;
using ValriVio.UI.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ValriVio.UI.Views.ExtendedEntry), typeof(ValriVio.Droid.Renderers.ExtendedEntryRenderer))]

namespace ValriVio.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class ExtendedEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Null while no element is attached; the handlers below assume the attached element is an
        /// ExtendedEntry.
        /// </summary>
        public ExtendedEntry ExtendedElement => Element == null ? null : (ExtendedEntry)Element;

        /// <summary>
        /// Stops the native handlers from being attached twice when OnElementChanged runs again for
        /// a new element.
        /// </summary>
        private bool _isListeningAlready;

        private global::Android.Graphics.Drawables.Drawable _defaultBackground;

        public ExtendedEntryRenderer( global::Android.Content.Context context ) : base(context)
        {
        }

        protected override void OnElementChanged( ElementChangedEventArgs<Entry> e )
        {
            base.OnElementChanged(e);

            if(Control != null && !_isListeningAlready && Droid.Helpers.ApiHelper.HasCompoundDrawablesRelativeWithIntrinsicBounds)
            {
                _isListeningAlready = true;

                // Saved before SetBackground runs, because SetBackground sets the background to
                // null when HasUnderline is false and the original drawable would otherwise be
                // lost.
                _defaultBackground = Control.Background;
                SetBackground();

                SetupReturnButton();

                Control.TextChanged += EditText_TextChanged;
                Control.FocusChange += EditText_FocusChange;
                Control.Touch += EditText_Touch;
                Control.EditorAction += EditText_EditorAction;
            }

            if(e.NewElement != null)
            {
                // Detaching from the previous element first keeps one renderer from answering
                // unfocus requests from two elements.
                if(e.OldElement != null)
                {
                    ((ExtendedEntry) e.OldElement).ForceUnfocusRequested -= Element_FocusChangeRequested;
                }

                ExtendedElement.ForceUnfocusRequested += Element_FocusChangeRequested;
            }
        }

        protected override void OnElementPropertyChanged( object sender , PropertyChangedEventArgs e )
        {
            if(e.PropertyName == ExtendedEntry.HasClearButtonProperty.PropertyName)
            {
                // Only a redraw is requested here; the text, touch and focus handlers show or hide
                // the clear icon itself.
                if(Droid.Helpers.ApiHelper.HasCompoundDrawablesRelativeWithIntrinsicBounds)
                {
                    Invalidate();
                }

                return;
            }

            if(e.PropertyName == ExtendedEntry.HasUnderlineProperty.PropertyName)
            {
                SetBackground();
                return;
            }

            base.OnElementPropertyChanged(sender, e);
        }

        private void SetBackground()
        {
            // Each branch changes the background only when it is not already in the wanted state;
            // with HasUnderline true, the saved default is put back.
            if(ExtendedElement.HasUnderline)
            {
                if(Control.Background == null)
                {
                    Control.Background = _defaultBackground;
                }

                return;
            }

            if(Control.Background != null)
            {
                Control.Background = null;
            }
        }

        private void EditText_Touch( object sender , global::Android.Views.View.TouchEventArgs e )
        {
            if(ExtendedElement.HasClearButton && e.Event.Action == global::Android.Views.MotionEventActions.Up)
            {
                if(Control.Text != null)
                {
                    Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.Entry_Clear_Button,
                                                                            0);
                }

                // Index 2 of GetCompoundDrawables is the right-hand drawable, where the end
                // drawable sits in a left-to-right layout.
                if(Control.GetCompoundDrawables()[2] != null)
                {
                    global::Android.Graphics.Drawables.Drawable closeButton = Control.GetCompoundDrawables()[2];
                    // A tap counts when its X lies within one icon width of Control.Right; for
                    // example, with Right at 500 and a 48-pixel icon, any X from 452 to 500 clears
                    // the text.
                    if(e.Event.GetX() >= Control.Right - closeButton.Bounds.Width() &&
                       e.Event.GetX() <= Control.Right)
                    {
                        Control.Text = string.Empty;
                        e.Handled = false;
                        return;
                    }
                }
            }

            // Touches are never marked handled, so the EditText still processes them for focus and
            // cursor placement.
            e.Handled = false;
        }

        private void EditText_TextChanged( object sender , global::Android.Text.TextChangedEventArgs e )
        {
            if(ExtendedElement.HasClearButton)
            {
                // The whole text decides, since AfterCount is only the length of the replacing
                // text in this one edit.
                if(!string.IsNullOrEmpty(Control.Text))
                {
                    Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.Entry_Clear_Button,
                                                                            0);
                }
                else
                {
                    Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
                }
            }
        }

        private void EditText_FocusChange( object sender , global::Android.Views.View.FocusChangeEventArgs e )
        {
            // Copies the native focus state to the element on every change, whether or not the
            // clear button is used.
            ExtendedElement.SetIsFocusedProperty(e.HasFocus);
            
            if(ExtendedElement.HasClearButton && !e.HasFocus)
            {
                // Losing focus removes the clear icon even if text remains; a text change or a
                // touch brings it back.
                Control.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
            }
        }

        private void EditText_EditorAction( object sender , global::Android.Widget.TextView.EditorActionEventArgs e )
        {
            if(ExtendedElement is null)
            {
                return;
            }
            
            // Done and Next both raise Completed, and marking the action handled stops the
            // keyboard's default action from running; other actions keep their default behaviour.
            if ( e.ActionId == global::Android.Views.InputMethods.ImeAction.Done || e.ActionId == global::Android.Views.InputMethods.ImeAction.Next ) {
                ExtendedElement.RaiseCompleted();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unhooks the native handlers and the element's unfocus request only if setup ran, then
        /// clears the flag so a repeated call skips this block.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if(_isListeningAlready)
            {
                if(ExtendedElement != null)
                {
                    ExtendedElement.ForceUnfocusRequested -= Element_FocusChangeRequested;
                }

                _isListeningAlready = false;
                _defaultBackground = null;

                Control.TextChanged -= EditText_TextChanged;
                Control.FocusChange -= EditText_FocusChange;
                Control.Touch -= EditText_Touch;
                Control.EditorAction -= EditText_EditorAction;
            }

            base.Dispose(disposing);
        }

        private void SetupReturnButton()
        {
            if(ExtendedElement is null)
            {
                return;
            }
            
            switch ( ExtendedElement.ReturnKeyType ) {
            case ExtendedEntry.ReturnKeyTypes.Next:
                Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Next;
                break;

            case ExtendedEntry.ReturnKeyTypes.Done:
                Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Done;
                break;

            default:
                Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.None;
                break;
            }
        }

        /// <summary>
        /// Runs when the shared element asks to drop focus: the native field loses focus, the
        /// keyboard is hidden, and the element's focus flag is set to false.
        /// </summary>
        private void Element_FocusChangeRequested( object sender , System.EventArgs e )
        {
            Control.ClearFocus();
            Control.HideKeyboard();
            
            ExtendedElement.SetIsFocusedProperty(false);
        }
    }
}
