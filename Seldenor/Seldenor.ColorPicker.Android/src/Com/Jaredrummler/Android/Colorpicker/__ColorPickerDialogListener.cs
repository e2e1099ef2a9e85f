using Android.Runtime;
using Java.Interop;

namespace Com.Jaredrummler.Android.Colorpicker {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.jaredrummler.android.colorpicker']/interface[@name='ColorPickerDialogListener']"
	[global::Android.Runtime.Register ("com/jaredrummler/android/colorpicker/ColorPickerDialogListener", "", "Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListenerInvoker")]
	public interface IColorPickerDialogListener : IJavaObject, IJavaPeerable {

		// Metadata.xml XPath method reference: path="/api/package[@name='com.jaredrummler.android.colorpicker']/interface[@name='ColorPickerDialogListener']/method[@name='onColorSelected' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[Register ("onColorSelected", "(II)V", "GetOnColorSelected_IIHandler:Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListenerInvoker, Seldenor.ColorPicker.Android")]
		void OnColorSelected (int p0, int p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.jaredrummler.android.colorpicker']/interface[@name='ColorPickerDialogListener']/method[@name='onDialogDismissed' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onDialogDismissed", "(I)V", "GetOnDialogDismissed_IHandler:Com.Jaredrummler.Android.Colorpicker.IColorPickerDialogListenerInvoker, Seldenor.ColorPicker.Android")]
		void OnDialogDismissed (int p0);

	}
}
