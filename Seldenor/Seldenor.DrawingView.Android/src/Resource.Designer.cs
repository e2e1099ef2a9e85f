#pragma warning disable 1591

namespace Seldenor.DrawingView.Android {
	
	
	public partial class Resource {
                public class String {

                    // aapt resource value: 0x7f0f0100
                    public const int drawing_view_dialog_text_placeholder = 2131689728;

                    // aapt resource value: 0x7f0f0101
                    public const int drawing_view_dialog_enter_text = 2131689729;

                    // aapt resource value: 0x7f0f0102
                    public const int drawing_view_dialog_done = 2131689730;

                    // aapt resource value: 0x7f0f0103
                    public const int drawing_view_dialog_cancel = 2131689731;

                    // aapt resource value: 0x7f0f0104
                    public const int drawing_view_dialog_selection_graffiti = 2131689732;

                    // aapt resource value: 0x7f0f0105
                    public const int drawing_view_dialog_selection_arrow = 2131689733;

                    // aapt resource value: 0x7f0f0106
                    public const int drawing_view_dialog_selection_line = 2131689734;

                    // aapt resource value: 0x7f0f0107
                    public const int drawing_view_dialog_selection_ruler_line = 2131689735;

                    // aapt resource value: 0x7f0f0108
                    public const int drawing_view_dialog_selection_ruler_arrow = 2131689736;

                    // aapt resource value: 0x7f0f0109
                    public const int drawing_view_dialog_selection_text = 2131689737;

                    // aapt resource value: 0x7f0f010a
                    public const int drawing_view_dialog_selection_cancel = 2131689738;

                    private String()
                    {
                    }
                }
	}
}
#pragma warning restore 1591
