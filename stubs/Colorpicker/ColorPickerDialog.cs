// Stand-in for the Java colour-picker library (com.jaredrummler.android.colorpicker.ColorPickerDialog), written
// from the app's calls: ColorPickerDialog.NewBuilder().SetColor(color).Create(), SetColorPickerDialogListener(listener),
// Show(fragmentManager, tag). The dialog offers the preset colours and a field for a custom "#RRGGBB" (starting
// with the colour given); a choice calls the listener's OnColorSelected(dialogId, color), and the dialog's
// closing, chosen or not, calls OnDialogDismissed(dialogId).
using System;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Com.Jaredrummler.Android.Colorpicker
{
    public class ColorPickerDialog : DialogFragment
    {
        /// <summary>The preset colours (the Material palette, black and white).</summary>
        static readonly (string Name, int Color)[] sPresets =
        {
            ("Red", unchecked((int)0xFFF44336)),
            ("Pink", unchecked((int)0xFFE91E63)),
            ("Purple", unchecked((int)0xFF9C27B0)),
            ("Deep purple", unchecked((int)0xFF673AB7)),
            ("Indigo", unchecked((int)0xFF3F51B5)),
            ("Blue", unchecked((int)0xFF2196F3)),
            ("Light blue", unchecked((int)0xFF03A9F4)),
            ("Cyan", unchecked((int)0xFF00BCD4)),
            ("Teal", unchecked((int)0xFF009688)),
            ("Green", unchecked((int)0xFF4CAF50)),
            ("Light green", unchecked((int)0xFF8BC34A)),
            ("Lime", unchecked((int)0xFFCDDC39)),
            ("Yellow", unchecked((int)0xFFFFEB3B)),
            ("Amber", unchecked((int)0xFFFFC107)),
            ("Orange", unchecked((int)0xFFFF9800)),
            ("Deep orange", unchecked((int)0xFFFF5722)),
            ("Brown", unchecked((int)0xFF795548)),
            ("Blue grey", unchecked((int)0xFF607D8B)),
            ("Grey", unchecked((int)0xFF9E9E9E)),
            ("Black", unchecked((int)0xFF000000)),
            ("White", unchecked((int)0xFFFFFFFF)),
        };

        int _color;
        int _dialogId;
        IColorPickerDialogListener _listener;

        public ColorPickerDialog()
        {
        }

        public static Builder NewBuilder() => new Builder();

        public void SetColorPickerDialogListener(IColorPickerDialogListener colorPickerDialogListener)
        {
            _listener = colorPickerDialogListener;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var context = Activity;
            var input = new EditText(context) { Text = ToHex(_color), Hint = "#RRGGBB" };
            var items = sPresets.Select(p => p.Name + " " + ToHex(p.Color)).ToArray();
            // The library shows its own palette view. This stub uses a plain AlertDialog instead:
            // tapping a preset in the list reports that colour at once. A hex text that does not
            // parse makes Select close the dialog without reporting any colour.
            return new AlertDialog.Builder(context)
                .SetTitle("Select a color")
                .SetItems(items, (sender, e) => Select(sPresets[e.Which].Color))
                .SetView(input)
                .SetPositiveButton("Select", (sender, e) =>
                {
                    if (TryParse(input.Text, out var color))
                    {
                        Select(color);
                    }
                })
                .SetNegativeButton("Cancel", (sender, e) => { })
                .Create();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            _listener?.OnDialogDismissed(_dialogId);
        }

        void Select(int color)
        {
            _color = color;
            _listener?.OnColorSelected(_dialogId, color);
        }

        static string ToHex(int color) => "#" + (color & 0xFFFFFF).ToString("X6", CultureInfo.InvariantCulture);

        /// <summary>"#RRGGBB" or "#AARRGGBB" (the # may be left out).</summary>
        static bool TryParse(string text, out int color)
        {
            color = 0;
            var hex = (text ?? string.Empty).Trim().TrimStart('#');
            if ((hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }

            color = unchecked((int)(hex.Length == 6 ? 0xFF000000 | value : value));
            return true;
        }

        public sealed class Builder
        {
            int _color = unchecked((int)0xFF000000);
            int _dialogId;

            internal Builder()
            {
            }

            /// <summary>The colour the dialog starts with.</summary>
            public Builder SetColor(int color)
            {
                _color = color;
                return this;
            }

            /// <summary>
            /// Create copies the colour and id into fields, not into the fragment's arguments as
            /// the library does. A dialog that Android recreates, for example after rotation,
            /// therefore comes back with colour 0, id 0 and no listener.
            /// </summary>
            public ColorPickerDialog Create() => new ColorPickerDialog { _color = _color, _dialogId = _dialogId };
        }
    }
}
