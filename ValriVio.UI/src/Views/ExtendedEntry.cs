/*
 * Extends Entry with bindable clear-button, underline and return-key settings, and splits focus
 * and completion handling by platform. On iOS, Focused, Unfocused and Completed subscriptions pass
 * straight to the base Entry events, and IsFocused reads the base state. On other platforms,
 * handlers land in the _focused, _unfocused and _completed delegates instead. Those fire only when
 * IsFocusedProperty changes through the IsFocused setter or SetIsFocusedProperty, or when
 * RaiseCompleted is called. ForceUnfocus likewise unfocuses directly on iOS and otherwise raises
 * ForceUnfocusRequested for its listeners to act on.
 */
using System;
using System.Linq.Expressions;
using MvvmCross;
using ValriVio.UI.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

namespace ValriVio.UI.Views
{
    [MvvmCross.Preserve(AllMembers = true)]

    public class ExtendedEntry : Entry
    {
        public bool HasClearButton
        {
            get { return (bool)GetValue(HasClearButtonProperty); }
            set { SetValue(HasClearButtonProperty, value); }
        }

        public static readonly BindableProperty HasClearButtonProperty = BindableProperty.Create(
          propertyName: nameof(HasClearButton),
          returnType: typeof(bool),
          declaringType: typeof(ExtendedEntry),
          defaultValue: false);

        public bool HasUnderline
        {
            get { return (bool)GetValue(HasUnderlineProperty); }
            set { SetValue(HasUnderlineProperty, value); }
        }

        public static readonly BindableProperty HasUnderlineProperty = BindableProperty.Create(
          propertyName: nameof(HasUnderline),
          returnType: typeof(bool),
          declaringType: typeof(ExtendedEntry),
          defaultValue: false);

        public ReturnKeyTypes ReturnKeyType
        {
            get { return (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty); }
            set { SetValue(ReturnKeyTypeProperty, value); }
        }

        public static readonly BindableProperty ReturnKeyTypeProperty = BindableProperty.Create(
          propertyName: nameof(ReturnKeyType),
          returnType: typeof(ReturnKeyTypes),
          declaringType: typeof(ExtendedEntry),
          defaultValue: ReturnKeyTypes.Default);

        /// <summary>
        /// Stored as-is in ReturnKeyTypeProperty, with Default as the default; this class attaches
        /// no behavior to the values.
        /// </summary>
        public enum ReturnKeyTypes
        {
            Default = 0,
            Next = 1,
            Done = 2
        };


        public event EventHandler<FocusEventArgs> _focused;

        /// <summary>
        /// The same platform test runs on add and on remove, so a handler is removed from the same
        /// delegate it was added to.
        /// </summary>
        public new event EventHandler<FocusEventArgs> Focused
        {
            add
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    base.Focused += value;
                }
                else
                {
                    _focused += value;
                }
            }
            remove
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    base.Focused -= value;
                }
                else
                {
                    _focused -= value;
                }
            }
        }

        public event EventHandler<FocusEventArgs> _unfocused;

        public new event EventHandler<FocusEventArgs> Unfocused
        {
            add
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    base.Unfocused += value;
                }
                else
                {
                    _unfocused += value;
                }
            }
            remove
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    base.Unfocused -= value;
                }
                else
                {
                    _unfocused -= value;
                }
            }
        }

        /// <summary>
        /// Backs IsFocused on platforms other than iOS. The change callback runs only when the
        /// stored value actually changes, so writing true twice raises Focused once.
        /// </summary>
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(
          propertyName: nameof(IsFocused),
          returnType: typeof(bool),
          declaringType: typeof(ExtendedEntry),
          defaultValue: false,
          propertyChanged: OnIsFocusedPropertyChanged);

        public new bool IsFocused
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return base.IsFocused;
                }
                else
                {
                    return (bool)GetValue(IsFocusedProperty);
                }
            }
            // On iOS the focus state belongs to the base Entry, so direct assignment throws there.
            // SetIsFocusedProperty writes the property without this check.
            set
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    throw new InvalidOperationException("Setting IsFocused directly is not supported on iOS");
                }
                else
                {
                    SetValue(IsFocusedProperty, value);
                }
            }
        }

        public void SetIsFocusedProperty(bool value)
        {
            SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Off iOS, a change from false to true first writes the value back, which changes nothing
        /// since it already matches. It then raises _focused with FocusEventArgs(this, true); a
        /// change to false raises _unfocused instead.
        /// </summary>
        static void OnIsFocusedPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var XamarinFormsEntry = (ExtendedEntry)bindable;

            if (XamarinFormsEntry == null)
            {
                return;
            }

            XamarinFormsEntry.IsFocused = (bool)newvalue;

            if (XamarinFormsEntry.IsFocused)
            {
                XamarinFormsEntry.OnFocused();
            }
            else
            {
                XamarinFormsEntry.OnUnfocus();
            }
        }

        void OnFocused()
        {
            _focused?.Invoke(this, new FocusEventArgs(this, true));
        }

        void OnUnfocus()
        {
            _unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public event EventHandler ForceUnfocusRequested;

        /// <summary>
        /// Off iOS, nothing is raised when the stored focus flag is already false, so listeners
        /// only hear about entries that this flag marks as focused.
        /// </summary>
        public void ForceUnfocus()
        {
            if (this.IsiOS())
            {
                base.Unfocus();
                return;
            }

            if (!IsFocused) return;

            ForceUnfocusRequested?.Invoke(this, EventArgs.Empty);
        }


        public event EventHandler _completed;

        public new event EventHandler Completed
        {
            add
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    base.Completed += value;
                }
                else
                {
                    _completed += value;
                }
            }
            remove
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    base.Completed -= value;
                }
                else
                {
                    _completed -= value;
                }
            }
        }

        /// <summary>
        /// Raises only the delegate used off iOS. On iOS, Completed handlers sit on the base event
        /// and are not reached by this call.
        /// </summary>
        public void RaiseCompleted()
        {
            _completed?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
