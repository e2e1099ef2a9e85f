/*
 * Builds the visual row for one project item: a two-column grid holding a type icon, a multi-line
 * label of bound text spans, and a transparent overlay that turns a tap into a command call. The
 * rows bind against the item as their binding context. `LoadDataTemplate` asks `FindResource` for
 * colors, fonts and the icon converter, and asks `FindReference` for the element whose binding
 * context supplies the open command. Both helpers walk `parentValues` nearest first, so that array
 * must be assigned before `LoadDataTemplate` runs, since iterating a null array throws.
 */
namespace ValriVio.UI.Pages.Addresses
{
    using ValriVio.UI.Effects;
    using Xamarin.Forms;

    public partial class AddressDetailsView : Xamarin.Forms.ContentView
    {
        private sealed partial class ProjectItemTemplateFactory
        {
            /// <summary>
            ///   The enclosing elements searched for resources and names, nearest first.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            ///   Builds the row of a project item: type icon, project details and a tappable overlay.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The first column is fixed at 28 units to match the icon label's width request.
                // The second column is sized to its content, and 8 units separate the two.
                var rootGrid = new Grid
                {
                    ColumnSpacing = 8d,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(28, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                    }
                };
                // Each call attaches a new name scope to the new root grid, so every built row
                // gets its own scope.
                Xamarin.Forms.Internals.NameScope.SetNameScope(rootGrid, new Xamarin.Forms.Internals.NameScope());

                var typeIconLabel = new Label
                {
                    FontFamily = (string)FindResource("fontAwesome5"),
                    WidthRequest = 28d,
                    MinimumWidthRequest = 28d,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("ColorTextPrimaryLight"),
                };
                Grid.SetRow(typeIconLabel, 0);
                Grid.SetColumn(typeIconLabel, 0);
                // The converter turns the item's `ProjectType` into the icon text, which is drawn
                // with the font found under the `fontAwesome5` resource key.
                typeIconLabel.SetBinding(Label.TextProperty, new Binding("ProjectType", converter: (IValueConverter)FindResource("ProjectItemTypeToIcon")));
                rootGrid.Children.Add(typeIconLabel);

                // The returned span's `Text` is bound to the given path. It resolves against the
                // binding context the span inherits from the row.
                Span CreateBoundSpan(string path)
                {
                    var span = new Span();
                    span.SetBinding(Span.TextProperty, path);
                    return span;
                }

                // The spans form three lines, for example "OrderNumber Description", then
                // "NameTitle: Name / OfficialInChargeTitle: OfficialInCharge / ControlNumberTitle:
                // ControlNumber", then "Status label: Status". Line breaks come from literal
                // newline spans.
                var details = new FormattedString();

                var orderNumberSpan = CreateBoundSpan("OrderNumber");
                orderNumberSpan.TextColor = (Color)FindResource("ColorAccent");
                details.Spans.Add(orderNumberSpan);
                // Only spans given an explicit `TextColor` differ from the label's
                // `ColorTextPrimary`; all other spans take the label's color.
                details.Spans.Add(new Span { Text = " ", TextColor = (Color)FindResource("ColorAccent") });
                var descriptionSpan = CreateBoundSpan("Description");
                descriptionSpan.TextColor = (Color)FindResource("ColorAccent");
                details.Spans.Add(descriptionSpan);
                details.Spans.Add(new Span { Text = "\n" });

                details.Spans.Add(CreateBoundSpan("NameTitle"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(CreateBoundSpan("Name"));
                details.Spans.Add(new Span { Text = " / ", TextColor = (Color)FindResource("ColorTextPrimaryLight") });

                details.Spans.Add(CreateBoundSpan("OfficialInChargeTitle"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(CreateBoundSpan("OfficialInCharge"));
                details.Spans.Add(new Span { Text = " / ", TextColor = (Color)FindResource("ColorTextPrimaryLight") });

                details.Spans.Add(CreateBoundSpan("ControlNumberTitle"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(CreateBoundSpan("ControlNumber"));
                details.Spans.Add(new Span { Text = "\n" });

                // This path indexes a `Resources` property on the binding context with the literal
                // key `AddressesPageLabelStatus`.
                details.Spans.Add(CreateBoundSpan("Resources[AddressesPageLabelStatus]"));
                details.Spans.Add(new Span { Text = ": " });
                details.Spans.Add(CreateBoundSpan("Status"));

                var detailsLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("ColorTextPrimary"),
                    FormattedText = details,
                };
                Grid.SetRow(detailsLabel, 0);
                Grid.SetColumn(detailsLabel, 1);
                rootGrid.Children.Add(detailsLabel);

                var tapRecognizer = new TapGestureRecognizer();
                // The command is read from the binding context of the element named
                // `mainContentView`, not from the row item.
                tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenProjectCommand", source: FindReference("mainContentView")));
                // The path "." passes the whole item as the command parameter.
                tapRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                // The overlay is added last and spans both columns, so it lies above the icon and
                // details and receives taps across the full row. The effect draws a ripple in the
                // `ColorEffectRipple` color.
                var overlay = new BoxView();
                Grid.SetRow(overlay, 0);
                Grid.SetColumn(overlay, 0);
                Grid.SetColumnSpan(overlay, 2);
                overlay.GestureRecognizers.Add(tapRecognizer);
                overlay.Effects.Add(new TransparentSelectableEffect
                {
                    IsBorderless = false,
                    Color = (Color)FindResource("ColorEffectRipple"),
                });
                rootGrid.Children.Add(overlay);

                return rootGrid;
            }

            private object FindResource(string key)
            {
                // The first visual element whose own resource dictionary holds the key wins.
                // Elements with no dictionary are skipped.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                // This fallback uses the dictionary indexer, which throws when the key is also
                // absent from the application resources.
                return Application.Current.Resources[key];
            }

            private object FindReference(string name)
            {
                // Only each parent's own name scope is searched, not scopes above it. The method
                // returns null when no parent's scope knows the name.
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }

                return null;
            }
        }
    }
}
