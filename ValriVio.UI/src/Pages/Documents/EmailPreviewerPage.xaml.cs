/*
 * A Xamarin Forms page that previews an email, shown as a detail page wrapped in a navigation
 * page. The constructor loads the XAML and gives the attachments flex layout an item template
 * built in code. When the page gets a new positive size, it pads the main grid from the device's
 * safe-area insets, with a minimum of 6. Each attachment chip looks up its colors, font and
 * converter through FindResource. A tap on a chip sends the attachment item to the view model's
 * AttachmentSelectedCommand.
 */
using System;

using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;

using ValriVio.Core.Models.Device;
using ValriVio.Core.ViewModels.Documents;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValriVio.UI.Pages.Documents
{
    [MvxMasterDetailPagePresentation(Position = MasterDetailPosition.Detail, WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPreviewerPage : MvxContentPage<EmailPreviewerViewModel>
    {
        /// <summary>
        /// Last size that padding was computed for; starting at 0 means the first positive
        /// allocation always applies padding.
        /// </summary>
        private double _lastWidth = 0;
        private double _lastHeight = 0;

        public EmailPreviewerPage()
        {
            InitializeComponent();

            // The attachment chips are built in code; see LoadAttachmentTemplate.
            BindableLayout.SetItemTemplate(flexLayoutAttachments, new DataTemplate(LoadAttachmentTemplate));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Zero or negative sizes skip the padding, but the base layout still runs.
            if (width <= 0 || height <= 0)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            // Repeated allocations of the same size skip recomputing the padding.
            if (_lastWidth == width && _lastHeight == height)
            {
                base.OnSizeAllocated(width, height);
                return;
            }

            _lastWidth = width;
            _lastHeight = height;

            // Left, right and bottom take the inset or 6, whichever is larger, so a left inset of
            // 44 gives 44 and an inset of 0 gives 6; top stays 6.
            Thickness<float> safeAreaInsets = ViewModel.DeviceInfoAdapter.SafeAreaInsets;
            gridMain.Padding = new Xamarin.Forms.Thickness(
                Math.Max(6d, (double)safeAreaInsets.Left),
                6d,
                Math.Max(6d, (double)safeAreaInsets.Right),
                Math.Max(6d, (double)safeAreaInsets.Bottom)
            );

            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Page resources win; otherwise the application dictionary's indexer is used, which throws
        /// if the key is missing there too.
        /// </summary>
        private object FindResource(string key)
        {
            object value;
            if (this.Resources != null && this.Resources.TryGetValue(key, out value))
                return value;
            return global::Xamarin.Forms.Application.Current.Resources[key];
        }

        private View LoadAttachmentTemplate()
        {
            var layout = new AbsoluteLayout
            {
                Padding = new Thickness(0, 0, 8, 8)
            };

            var frame = new Frame
            {
                Padding = new Thickness(12, 8),
                CornerRadius = 12f,
                BackgroundColor = (Color)FindResource("ColorEffectBorderLight"),
                BorderColor = (Color)FindResource("ColorEffectBorder"),
                HasShadow = false
            };
            AbsoluteLayout.SetLayoutFlags(frame, AbsoluteLayoutFlags.None);
            // -1 is AbsoluteLayout's auto-size value, so the frame sizes to its content at the
            // origin.
            AbsoluteLayout.SetLayoutBounds(frame, new Rectangle(0, 0, -1, -1));

            var tap = new TapGestureRecognizer();
            // A chip's BindingContext is the attachment item, so the command comes from gridMain's
            // context and "." passes the item itself.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AttachmentSelectedCommand", source: this.gridMain));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            frame.GestureRecognizers.Add(tap);

            var stack = new StackLayout
            {
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal
            };

            var iconLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)FindResource("ColorAccent"),
                FontFamily = (string)FindResource("fontAwesome5Regular")
            };
            // FileName feeds both labels: converted to an icon glyph here, shown unchanged below.
            iconLabel.SetBinding(Label.TextProperty, new Binding("FileName", converter: (IValueConverter)FindResource("FileNameToIcon")));
            stack.Children.Add(iconLabel);

            var nameLabel = new Label
            {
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
