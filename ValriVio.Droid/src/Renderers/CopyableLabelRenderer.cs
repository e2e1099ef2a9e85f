/*
 * Makes the native TextView of each CopyableLabel selectable, so its text can be selected and
 * copied; this runs after the base renderer has set up Control, on every element change.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MvvmCross;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ValriVio.UI.Views.CopyableLabel), typeof(ValriVio.Droid.Renderers.CopyableLabelRenderer))]

namespace ValriVio.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class CopyableLabelRenderer : LabelRenderer
    {
        public CopyableLabelRenderer( Context context ) : base(context)
        {
        }

        protected override void OnElementChanged( ElementChangedEventArgs<Label> e )
        {
            base.OnElementChanged(e);

            Control.SetTextIsSelectable(true);
        }
    }
}
