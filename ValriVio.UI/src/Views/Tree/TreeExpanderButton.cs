/*
 * Builds the expand/collapse control for the tree node set as its binding context. It shows an
 * empty 28×28 box for childless nodes, or a glyph label otherwise.
 */
using Xamarin.Forms;
using MvvmCross;

namespace ValriVio.UI.Views.Tree
{
    [Preserve(AllMembers = true)]
    public class TreeExpanderButton : ContentView
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var node = (TreeViewNode) BindingContext;
            // Null and empty Children both count as empty, and ShowExpandButtonIfEmpty forces the
            // label anyway. The box matches the label's width, so rows stay aligned.
            if ((node.Children == null || node.Children.Count == 0) && !node.ShowExpandButtonIfEmpty)
            {
                Content = new BoxView
                {
                    HeightRequest = 28, WidthRequest = 28
                };
            }
            else
            {
                // Content is rebuilt only when the binding context changes, so the glyph reflects
                // IsExpanded at that moment rather than through a binding.
                Content = new Label
                {
                    FontFamily = (string) Application.Current.Resources["fontAwesome5"],
                    TextColor = (Color) Application.Current.Resources["ColorEffectBorder"],
                    Text = node.IsExpanded ? "\uf0d7" : "\uf0da",
                    FontSize = 24,
                    WidthRequest = 28,
                    HeightRequest = 28,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
            }
        }
    }
}
