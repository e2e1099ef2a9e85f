/*
 * Wraps a Java object that implements the color picker dialog listener so .NET code can call it.
 * It also supplies static native callbacks through which Java reaches a .NET implementation. The
 * constructor checks the handle's class and keeps a global reference to the object's class for
 * method lookups, which Dispose releases. Outgoing calls look up the Java method ID once per
 * instance, then pass the int arguments in a stack-allocated JValue array. Incoming calls go
 * through lazily created delegates, which find the managed listener for the native handle and
 * forward the arguments to it.
 */
using Android.Runtime;
using Com.Jaredrummler.Android.Colorpicker;
using Java.Interop;
using System;

namespace Com.Jaredrummler.Android.Colorpicker
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.jaredrummler.android.colorpicker']/interface[@name='ColorPickerDialogListener']"
	[global::Android.Runtime.RegisterAttribute("com/jaredrummler/android/colorpicker/ColorPickerDialogListener", DoNotGenerateAcw=true)]
	internal class IColorPickerDialogListenerInvoker : global::Java.Lang.Object, global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener {
		IntPtr class_ref;

		/// <summary>
		/// Class of the listener interface itself, used by Validate; class_ref instead holds the
		/// concrete class of the wrapped object.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static new global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener? GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener> (handle, transfer);
		}
		
		/// <summary>
		/// Runs before the base constructor takes the handle, so an object that does not implement
		/// the interface is rejected with InvalidCastException before any wrapper exists.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.jaredrummler.android.colorpicker.ColorPickerDialogListener"));
			return handle;
		}

		/// <summary>
		/// Zeroing class_ref after deleting it makes a second Dispose skip the delete.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (class_ref);
			class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IColorPickerDialogListenerInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference. It is promoted to a global one so it stays
			// valid for later method lookups, then the local one is freed.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate? cb_onColorSelected_II;
#pragma warning disable 0169
		static Delegate GetOnColorSelected_IIHandler ()
		{
			// Created on first request and cached in a static field, so every later request
			// returns the same delegate.
			if (cb_onColorSelected_II == null)
				cb_onColorSelected_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_V) n_OnColorSelected_II);
			return cb_onColorSelected_II;
		}

		static void n_OnColorSelected_II (IntPtr jnienv, IntPtr native__this, int p0, int p1)
		{
			// DoNotTransfer leaves ownership of native__this with the caller; the call goes to the
			// managed object already tied to that Java instance.
			global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener? __this = global::Java.Lang.Object.GetObject<global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnColorSelected (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onColorSelected_II;
		public unsafe void OnColorSelected (int p0, int p1)
		{
			// Zero means not yet looked up; afterwards the ID found against class_ref is reused
			// for this instance.
			if (id_onColorSelected_II == IntPtr.Zero)
				id_onColorSelected_II = JNIEnv.GetMethodID (class_ref, "onColorSelected", "(II)V");
			// Two slots, one per int, in the parameter order of the (II)V signature.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onColorSelected_II, __args);
		}

		static Delegate? cb_onDialogDismissed_I;
#pragma warning disable 0169
		static Delegate GetOnDialogDismissed_IHandler ()
		{
			if (cb_onDialogDismissed_I == null)
				cb_onDialogDismissed_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_OnDialogDismissed_I);
			return cb_onDialogDismissed_I;
		}

		static void n_OnDialogDismissed_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener? __this = global::Java.Lang.Object.GetObject<global::Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnDialogDismissed (p0);
		}
#pragma warning restore 0169

		IntPtr id_onDialogDismissed_I;
		public unsafe void OnDialogDismissed (int p0)
		{
			if (id_onDialogDismissed_I == IntPtr.Zero)
				id_onDialogDismissed_I = JNIEnv.GetMethodID (class_ref, "onDialogDismissed", "(I)V");
			// One slot for the single int of the (I)V signature.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onDialogDismissed_I, __args);
		}

		/// <summary>
		/// Peer-member table keyed by the Java interface name; java_class_ref, JniPeerMembers and
		/// ThresholdType all read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/jaredrummler/android/colorpicker/ColorPickerDialogListener", typeof (IColorPickerDialogListenerInvoker));
	}
}
