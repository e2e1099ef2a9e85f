/*
 * Loads the page's XAML and builds, in code, the view for one email attachment.
 * `__InitComponentRuntime` loads the markup and caches `gridMain`. That must happen before
 * `LoadAttachmentTemplate` runs, because the tap binding uses `gridMain` as its source.
 * `FindResource` supplies colors, the font and the converter, checking page resources before
 * application resources. Each template is a padded `AbsoluteLayout` holding a rounded, tappable
 * `Frame` with an icon label and a name label in a row.
 */
namespace ValriVio.UI.Pages.Documents {
    using Xamarin.Forms;


    public partial class EmailPreviewerPage : global::MvvmCross.Forms.Views.MvxContentPage<global::ValriVio.Core.ViewModels.Documents.EmailPreviewerViewModel> {
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(EmailPreviewerPage));
            this.gridMain = this.FindByName<Xamarin.Forms.Grid>("gridMain");
        }

        /// <summary>
        /// Page-level entries win over application-level ones. A key missing from both ends in the
        /// application dictionary's indexer.
        /// </summary>
        private object FindResource(string key) {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
                return value;
            return global::Xamarin.Forms.Application.Current.Resources[key];
        }

        private View LoadAttachmentTemplate() {
            var layout = new AbsoluteLayout {
                Padding = new Thickness(0, 0, 8, 8)
            };

            var frame = new Frame {
                Padding = new Thickness(12, 8),
                CornerRadius = 12f,
                BackgroundColor = (Color)FindResource("ColorEffectBorderLight"),
                BorderColor = (Color)FindResource("ColorEffectBorder"),
                HasShadow = false
            };
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.None);
            // Width and height of -1 with no flags mean auto-size, so the frame fits its content.
            // The outer padding of 8 on the right and bottom spaces neighbouring items.
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0, 0, -1, -1));

            var tap = new TapGestureRecognizer();
            // The template's binding context is the attachment item, so the command is reached
            // through `gridMain`'s `BindingContext` instead.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentSelectedCommand", source: this.gridMain));
            // `"."` passes the whole attachment item to the command.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            frame.GestureRecognizers.Add(tap);

            var stack = new StackLayout {
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal
            };

            var iconLabel = new Label {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindResource("ColorAccent"),
                FontFamily = (string)FindResource("fontAwesome5Regular")
            };
            // The converter maps the file name to the glyph text drawn in the icon font.
            iconLabel.SetBinding(Label.TextProperty, new Binding("FileName", converter: (IValueConverter)FindResource("FileNameToIcon")));
            stack.Children.Add(iconLabel);

            var nameLabel = new Label {
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
            stack.Children.Add(nameLabel);

            frame.Content = stack;
            layout.Children.Add(frame);
            return layout;
        }
    }
}
