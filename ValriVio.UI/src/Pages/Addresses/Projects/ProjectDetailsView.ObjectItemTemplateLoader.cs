/*
 * Builds by hand the view for one project item. The view is a grid with a fixed 28-unit icon
 * column and a star column holding a multi-line formatted details label, covered by a transparent
 * tap area across both columns. LoadDataTemplate does the building. It gets colours, fonts and the
 * converter through FindResource, and the tap command's source through FindByName. Both helpers
 * walk parentValues, so that array must be filled before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using ValriVio.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    public partial class ProjectDetailsView : ContentView
    {
        private sealed partial class ObjectItemTemplateLoader
        {
            /// <summary>
            /// The enclosing template, resources and view, searched nearest first.
            /// </summary>
            internal object[] parentValues;
            internal ProjectDetailsView root;

            internal object LoadDataTemplate()
            {
                var grid = new Grid { ColumnSpacing = 8d };
                // Each item grid gets its own name scope, separate from the scopes held by
                // parentValues.
                NameScope.SetNameScope(grid, new NameScope());
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var typeIconLabel = new Label();
                Grid.SetRow(typeIconLabel, 0);
                Grid.SetColumn(typeIconLabel, 0);
                // The icon text is ProjectType passed through the ProjectItemTypeToIcon converter,
                // and it is drawn in the font resolved on the next line.
                typeIconLabel.SetBinding(Label.TextProperty, new Binding("ProjectType", converter: (IValueConverter)FindResource("ProjectItemTypeToIcon")));
                typeIconLabel.FontFamily = (string)FindResource("fontAwesome5");
                // Matches the 28-unit width of the first column, so the centred icon fills exactly
                // that column.
                typeIconLabel.WidthRequest = 28d;
                typeIconLabel.MinimumWidthRequest = 28d;
                typeIconLabel.HorizontalTextAlignment = TextAlignment.Center;
                typeIconLabel.VerticalTextAlignment = TextAlignment.Center;
                typeIconLabel.TextColor = (Color)FindResource("ColorTextPrimaryLight");
                grid.Children.Add(typeIconLabel);

                var detailsLabel = new Label();
                Grid.SetRow(detailsLabel, 0);
                Grid.SetColumn(detailsLabel, 1);
                detailsLabel.VerticalTextAlignment = TextAlignment.Center;
                detailsLabel.TextColor = (Color)FindResource("ColorTextPrimary");

                // Local helper that returns a span whose text is bound to the given path on the
                // item's binding context; callers set the colour where needed.
                Span BoundSpan(string path)
                {
                    var span = new Span();
                    span.SetBinding(Span.TextProperty, path);
                    return span;
                }

                // The text reads as three lines. The first holds the order number and description
                // in the accent colour. The second holds name, official in charge and control
                // number, each after its title, split by light " / " dividers. The third holds the
                // status title and status.
                var details = new FormattedString();

                var orderNumberSpan = BoundSpan("OrderNumber");
                orderNumberSpan.TextColor = (Color)FindResource("ColorAccent");
                details.Spans.Add(orderNumberSpan);
                details.Spans.Add(new Span { Text = " ", TextColor = (Color)FindResource("ColorAccent") });
                var descriptionSpan = BoundSpan("Description");
                descriptionSpan.TextColor = (Color)FindResource("ColorAccent");
                details.Spans.Add(descriptionSpan);
                details.Spans.Add(new Span { Text = "\n" });

                details.Spans.Add(BoundSpan("NameTitle"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(BoundSpan("Name"));
                details.Spans.Add(new Span { Text = " / ", TextColor = (Color)FindResource("ColorTextPrimaryLight") });

                details.Spans.Add(BoundSpan("OfficialInChargeTitle"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(BoundSpan("OfficialInCharge"));
                details.Spans.Add(new Span { Text = " / ", TextColor = (Color)FindResource("ColorTextPrimaryLight") });

                details.Spans.Add(BoundSpan("ControlNumberTitle"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(BoundSpan("ControlNumber"));
                details.Spans.Add(new Span { Text = "\n" });

                // The status title is bound through an indexer on a Resources member of the item's
                // binding context, not looked up with FindResource, so it comes from the item.
                details.Spans.Add(BoundSpan("Resources[AddressesPageLabelStatus]"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(BoundSpan("Status"));

                detailsLabel.FormattedText = details;
                grid.Children.Add(detailsLabel);

                // Added to the grid last, so it sits on top of both labels across both columns and
                // receives taps for the whole row.
                var tapArea = new BoxView();
                Grid.SetRow(tapArea, 0);
                Grid.SetColumn(tapArea, 0);
                Grid.SetColumnSpan(tapArea, 2);

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The command is read from the binding context of the element named
                // mainContentView, found through the enclosing name scopes, while the item's own
                // context is the project. The parameter path "." passes that project to the
                // command.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenProjectCommand", source: FindByName("mainContentView")));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tapArea.GestureRecognizers.Add(tapGestureRecognizer);

                // Adds a bordered ripple in the ColorEffectRipple colour to the tap area.
                var selectableEffect = new TransparentSelectableEffect();
                selectableEffect.IsBorderless = false;
                selectableEffect.Color = (Color)FindResource("ColorEffectRipple");
                tapArea.Effects.Add(selectableEffect);
                grid.Children.Add(tapArea);

                return grid;
            }

            /// <summary>
            /// Returns the first match from the name scopes attached to parentValues, nearest
            /// first. Values that are not bindable or have no scope are skipped, and null comes
            /// back when no scope knows the name.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }

            /// <summary>
            /// Only VisualElement entries in parentValues are searched, nearest first, then the
            /// application's resources. A missing key throws KeyNotFoundException instead of
            /// returning null, so an unknown key fails while the template loads.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        return resource;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
