/*
 * Builds a project row for a Telerik list view in code. The row is a one-row grid with three
 * columns: an indent, an icon label and a name label, wrapped in a ListViewTemplateCell. Widths,
 * margins, converters and the icon font are looked up by key through FindResource. That lookup
 * reads parentValues, so the field must be set to a non-null array before LoadDataTemplate runs.
 * The bindings read ProjectType, IsOfflineEnabled and DisplayedName from each item's binding
 * context.
 */
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Addresses.Projects
{
    public partial class ProjectsListView
    {
        private sealed partial class ProjectItemTemplate
        {
            /// <summary>
            /// The enclosing elements whose resources are searched, nearest first.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var grid = new Grid()
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition()
                        {
                            // Column 0 gets no child, so its resource width only indents the row.
                            Width=(GridLength)FindResource("SizeLevelOffset")
                        },
                        new ColumnDefinition()
                        {
                            Width=(GridLength)FindResource("SizeColumnLeft")
                        },
                        new ColumnDefinition()
                        {
                            Width=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*")
                        }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition()
                        {
                            Height=(GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto")
                        }
                    },
                    ColumnSpacing=0
                };
                // Icon label for column 1. Its height is the Value of the SizeToolbar resource, so
                // that resource must be a GridLength or the cast throws InvalidCastException.
                var column_image = new Label()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    Margin = (Thickness)FindResource("MarginDefaultLeft"),
                    HeightRequest = ((GridLength)FindResource("SizeToolbar")).Value,
                    VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center"),
                    HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
                };
                Grid.SetColumn(column_image, 1);
                // The converter maps ProjectType to the glyph text, and the next binding colours
                // the glyph by IsOfflineEnabled.
                column_image.SetBinding(Label.TextProperty, new Binding()
                {
                    Converter = (IValueConverter)FindResource("ListItemTypeToIcon"),
                    Path = "ProjectType"
                });
                column_image.SetBinding(Label.TextColorProperty, new Binding()
                {
                    Converter = (IValueConverter)FindResource("OfflineStatusToIconColor"),
                    Path = "IsOfflineEnabled"
                });
                // The resource is cast to string, so it must hold the font family name that the
                // glyph text expects.
                column_image.FontFamily = (string)FindResource("fontAwesome5");

                grid.Children.Add(column_image);

                // Name label for column 2, the star column, which takes the leftover width. Long
                // names are cut with an ellipsis at the end.
                var column_text = new Label()
                {
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                Grid.SetColumn(column_text, 2);
                column_text.SetBinding(Label.TextProperty, new Binding()
                {
                    Path = "DisplayedName"
                });
                column_text.SetBinding(Label.TextColorProperty, new Binding()
                {
                    Converter = (IValueConverter)FindResource("OfflineStatusToTextColor"),
                    Path = "IsOfflineEnabled"
                });
                column_text.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");

                grid.Children.Add(column_text);

                var viewCell = new ListViewTemplateCell()
                {
                    View = grid
                };

                return viewCell;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match, so a nearer dictionary
            /// shadows a farther one. Each entry supplies the Resources of a VisualElement, the
            /// Resources of an Application, or itself if it is a ResourceDictionary. Any other
            /// entry is skipped.
            /// </summary>
            object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    var resources = (parent as VisualElement)?.Resources
                        ?? (parent as Application)?.Resources
                        ?? parent as ResourceDictionary;
                    if (resources != null && resources.TryGetValue(key, out var value))
                        return value;
                }

                // Falls back to the running application's dictionary. The check is skipped when
                // Application.Current is null.
                var applicationResources = Application.Current?.Resources;
                if (applicationResources != null && applicationResources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                // A missing key stops template loading here instead of returning null and failing
                // later in a cast.
                throw new XamlParseException($"StaticResource not found for key {key}");
            }
        }
    }
}
