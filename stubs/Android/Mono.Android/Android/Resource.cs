// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// The framework's resource ids (android.R) the app and the other stand-ins name, with the platform's
// public id values. Their values come from the framework table in Android.Content.Res.ResourceTable.
namespace Android
{
    public sealed class Resource
    {
        Resource()
        {
        }

        public sealed class Attribute
        {
            Attribute()
            {
            }

            public const int ProgressBarStyleHorizontal = 16842872;          // 0x01010078
            public const int SelectableItemBackground = 16843534;            // 0x0101030e
            public const int SelectableItemBackgroundBorderless = 16843868;  // 0x0101045c
            public const int TextColorPrimary = 16842806;                    // 0x01010036
            public const int ColorPrimary = 16843827;                        // 0x01010433
            public const int ColorAccent = 16843829;                         // 0x01010435
            public const int ColorBackground = 16842801;                     // 0x01010031
            public const int ActionBarSize = 16843499;                       // 0x010102eb
        }

        public sealed class Color
        {
            Color()
            {
            }

            public const int White = 17170443;        // 0x0106000b
            public const int Black = 17170444;        // 0x0106000c
            public const int Transparent = 17170445;  // 0x0106000d
        }

        public sealed class Drawable
        {
            Drawable()
            {
            }

            public const int IcDialogAlert = 17301543;  // 0x01080027
            public const int IcMenuShare = 17301586;    // 0x01080052
        }

        public sealed class Id
        {
            Id()
            {
            }

            public const int Content = 16908290;  // 0x01020002
            public const int Home = 16908332;     // 0x0102002c
            public const int Text1 = 16908308;    // 0x01020014
        }

        public sealed class String
        {
            String()
            {
            }

            public const int Cancel = 17039360;  // 0x01040000
            public const int No = 17039369;      // 0x01040009
            public const int Ok = 17039370;      // 0x0104000a
            public const int Yes = 17039379;     // 0x01040013
        }

        public sealed class Style
        {
            Style()
            {
            }

            public const int Theme = 16973829;  // 0x01030005
        }
    }
}
