/*
 * Adapts Java calls on the color picker dialog listener into .NET events. The constructor creates
 * the matching Java object. Each callback from Java wraps its int arguments in event args and
 * raises the matching handler, passing the sender stored at construction. A callback with no
 * handler attached does nothing.
 */
using Android.Runtime;
using System;

namespace Com.Jaredrummler.Android.Colorpicker
{
	[global::Android.Runtime.Register ("mono/com/jaredrummler/android/colorpicker/ColorPickerDialogListenerImplementor")]
	internal sealed class IColorPickerDialogListenerImplementor : global::Java.Lang.Object, IColorPickerDialogListener {
		object sender;

		public IColorPickerDialogListenerImplementor (object sender)
			: base (
				global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/jaredrummler/android/colorpicker/ColorPickerDialogListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			// Completes the Java object creation begun in the base constructor call, using the
			// same "()V" constructor signature.
			global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
			this.sender = sender;
		}

		public EventHandler<ColorSelectedEventArgs> OnColorSelectedHandler;

		public void OnColorSelected (int p0, int p1)
		{
			// Reading the field into a local first means the null check and the call see the same
			// delegate even if the field changes in between.
			EventHandler<ColorSelectedEventArgs> handler = OnColorSelectedHandler;
			if (handler != null)
				handler (sender, new ColorSelectedEventArgs (p0, p1));
		}

		public EventHandler<DialogDismissedEventArgs> OnDialogDismissedHandler;

		public void OnDialogDismissed (int p0)
		{
			EventHandler<DialogDismissedEventArgs> handler = OnDialogDismissedHandler;
			if (handler != null)
				handler (sender, new DialogDismissedEventArgs (p0));
		}

		internal static bool __IsEmpty (IColorPickerDialogListenerImplementor value)
		{
			// True only when neither handler is set; value itself must not be null.
			return value.OnColorSelectedHandler == null && value.OnDialogDismissedHandler == null;
		}
	}
}
