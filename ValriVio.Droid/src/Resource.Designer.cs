#pragma warning disable 1591

namespace ValriVio.Droid {
	
	
	public partial class Resource {
		public partial class Styleable {
			
			private Styleable() {
			}
		}
                public class Attribute {

                    // aapt resource value: 0x7f010000
                    public const int selectableItemBackground = 2130771968;

                    // aapt resource value: 0x7f010001
                    public const int selectableItemBackgroundBorderless = 2130771969;

                    private Attribute()
                    {
                    }
                }
                public class Color {

                    // aapt resource value: 0x7f030000
                    public const int colorAccent = 2130903040;

                    // aapt resource value: 0x7f030001
                    public const int colorPrimary = 2130903041;

                    // aapt resource value: 0x7f030002
                    public const int colorPrimaryDark = 2130903042;

                    private Color()
                    {
                    }
                }
                public class Drawable {

                    // aapt resource value: 0x7f060000
                    public const int appiconsync_foreground_72 = 2131099648;

                    // aapt resource value: 0x7f060001
                    public const int Entry_Clear_Button = 2131099649;

                    // aapt resource value: 0x7f060002
                    public const int msnotify = 2131099650;

                    private Drawable()
                    {
                    }
                }
                public class Layout {

                    // aapt resource value: 0x7f0b0000
                    public const int Tabbar = 2131427328;

                    // aapt resource value: 0x7f0b0001
                    public const int Toolbar = 2131427329;

                    private Layout()
                    {
                    }
                }
                public class Mipmap {

                    // aapt resource value: 0x7f0c0000
                    public const int ic_launcher = 2131492864;

                    // aapt resource value: 0x7f0c0001
                    public const int ic_launcher_round = 2131492865;

                    // aapt resource value: 0x7f0c0002
                    public const int ic_valrivio = 2131492866;

                    private Mipmap()
                    {
                    }
                }
                public class String {

                    // aapt resource value: 0x7f0f0000
                    public const int app_domain_documents_provider = 2131689472;

                    // aapt resource value: 0x7f0f0001
                    public const int app_name = 2131689473;

                    // aapt resource value: 0x7f0f0002
                    public const int app_name_seldenor = 2131689474;

                    private String()
                    {
                    }
                }
                public class Style {

                    // aapt resource value: 0x7f100000
                    public const int AppTheme = 2131755008;

                    // aapt resource value: 0x7f100001
                    public const int AppTheme_Splash = 2131755009;

                    // aapt resource value: 0x7f100002
                    public const int MainTheme = 2131755010;

                    private Style()
                    {
                    }
                }
                public class Xml {

                    // aapt resource value: 0x7f110000
                    public const int filepaths = 2131820544;

                    // aapt resource value: 0x7f110001
                    public const int image_share_filepaths = 2131820545;

                    // aapt resource value: 0x7f110002
                    public const int standalone_badge = 2131820546;

                    // aapt resource value: 0x7f110003
                    public const int standalone_badge_gravity_bottom_end = 2131820547;

                    // aapt resource value: 0x7f110004
                    public const int standalone_badge_gravity_bottom_start = 2131820548;

                    // aapt resource value: 0x7f110005
                    public const int standalone_badge_gravity_top_start = 2131820549;

                    // aapt resource value: 0x7f110006
                    public const int standalone_badge_offset = 2131820550;

                    // aapt resource value: 0x7f110007
                    public const int xamarin_essentials_fileprovider_file_paths = 2131820551;

                    static Xml()
                    {
                        global::Android.Runtime.ResourceIdManager.UpdateIdValues();
                    }

                    private Xml()
                    {
                    }
                }
	}
}
#pragma warning restore 1591
