/*
 * Xamarin.Forms Android renderer for the shared DrawingView element. It stacks a photo ImageView,
 * a native drawing surface and a column of round icon buttons in one FrameLayout. Init must run
 * before any renderer is constructed, to supply the dialog service, the icon font asset and,
 * optionally, the current activity. Element properties (tint, file path, busy) reach the native
 * views through the Update methods, and the native surface's property changes flow back as button
 * visibility and SetIsEmpty calls. The photo is decoded on a background task and applied on the
 * main looper, with _isDisposed guarding each step. JpegSaveInvoker lets the element render the
 * photo plus the drawing into a JPEG stream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Seldenor.DrawingView.Android;
using Seldenor.DrawingView.Android.ColorPicker;
using Seldenor.DrawingView.Core;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;
using Matrix = Android.Graphics.Matrix;
using Size = Xamarin.Forms.Size;
using Resource = Seldenor.DrawingView.Android.Resource;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Fragment = AndroidX.Fragment.App.Fragment;
using Google.Android.Material.TextField;
using Java.Lang;
using Android.Views.InputMethods;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Seldenor.DrawingView.Core.DrawingView), typeof(Seldenor.DrawingView.Android.DrawingViewRenderer))]

namespace Seldenor.DrawingView.Android
{
    public class DrawingViewRenderer : ViewRenderer<Core.DrawingView, ViewGroup>
    {
        /// <summary>
        /// Pixel sizes derived from dp in the constructor. They are used both for layout and for
        /// the circle radius of each button background.
        /// </summary>
        private  readonly int _buttonSize;
        private  readonly int _buttonSpacing;

        private readonly Typeface _typeface;
        private readonly IUserDialogs _userDialogs;
        private readonly IColorPicker _colorPicker;
        private ViewGroup _viewController;
        /// <summary>
        /// Set first in Dispose and checked by UpdateImage's background and posted callbacks, so a
        /// late image load doesn't touch a disposed renderer.
        /// </summary>
        private bool _isDisposed;

        private ImageView ImageView { get; set; }
        private DrawingView DrawingView { get; set; }
        private Button ToolButton { get; set; }
        private Button TrackButton { get; set; }
        private Button SaveButton { get; set; }
        private Button CloseButton { get; set; }
        private Button ColorPickerButton { get; set; }
        private Button TextButton { get; set; }

        /// <summary>
        /// A new array on each access. Its order sets the stacking from the bottom (index 0
        /// lowest). Entries are null until OnElementChanged builds the buttons, which is why
        /// callers check each one.
        /// </summary>
        private Button[] ActionButtons => new[]
        {
            ToolButton, SaveButton, CloseButton, ColorPickerButton, TrackButton, TextButton
        };
        /// <summary>
        /// Static factories set by Init and shared by every renderer instance. They are invoked in
        /// each constructor.
        /// </summary>
        private static Func<IUserDialogs> sUserDialogs;
        private static Func<Activity> _sCurrentActivity;
        private static Func<string> sfontAwesome;

        /// <summary>
        /// Initializer with fontAwesome
        /// </summary>
        public static void Init(Func<IUserDialogs> userDialogs, Func<string> fontAwesome)
        {
            sUserDialogs = userDialogs;
            sfontAwesome = fontAwesome;
        }
        /// <summary>
        /// Also supplies the activity factory handed to the color picker. The two-argument overload
        /// leaves any activity factory set earlier unchanged.
        /// </summary>
        public static void Init(Func<IUserDialogs> userDialogs, Func<Activity> currentActivity, Func<string> fontAwesome)
        {
            sUserDialogs = userDialogs;
            _sCurrentActivity = currentActivity;
            sfontAwesome = fontAwesome;
        }

        /// <summary>
        /// Indexed by (int)DrawingType in SetDrawingViewType, so the order must follow the enum's
        /// numeric values with one entry per value.
        /// </summary>
        private string[] ToolButtonTexts { get;} = { "\uf30c", "\uf545", "\uf338", "\uf546", "\uf1fc", "\uf031" };

        /// <summary>
        /// Throws unless Init has set the dialog and font factories. The activity factory is
        /// optional and only chooses which ColorPickerImplementation constructor runs.
        /// </summary>
        public DrawingViewRenderer(Context context) : base(context)
        {
            if (sUserDialogs == null
                || sfontAwesome == null)
            {
                throw new InvalidOperationException("You should call Init() first");
            }

            _buttonSize = 36.DpToPixels();
            _buttonSpacing = 12.DpToPixels();
            _typeface = Typeface.CreateFromAsset(context.Assets, sfontAwesome());
            _userDialogs = sUserDialogs();
            _colorPicker = _sCurrentActivity != null ? new ColorPickerImplementation(_sCurrentActivity) : new ColorPickerImplementation();
        }

        /// <summary>
        /// Unsubscribes from the native surface and clears JpegSaveInvoker, so the element can no
        /// longer call into this renderer once it is gone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isDisposed = true;
                if (DrawingView != null)
                {
                    DrawingView.PropertyChanged -= Handle_DrawingViewPropertyChanged;
                    RemoveView(DrawingView);
                }

                if (Element != null)
                {
                    Element.JpegSaveInvoker = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Zero padding lets the icon glyph fit inside the small fixed square the layout gives each
        /// button.
        /// </summary>
        private Button CreateButton() {
            var btn = new Button(Context);
            btn.Typeface = _typeface;
            btn.SetTextSize(global::Android.Util.ComplexUnitType.Dip, 14);
            btn.SetPadding(0,0,0,0);
            return btn;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Core.DrawingView> e)
        {
            var oldElement = e.OldElement;
            if (oldElement != null)
            {
                // Detaching the old element first stops it from invoking saves on this renderer
                // after it is replaced.
                oldElement.JpegSaveInvoker = null;
            }

            // The native views are built only once; a later element change reuses them and
            // rewires the new element.
            if (e.OldElement == null && Control == null)
            {
                ToolButton = CreateButton();
                ToolButton.Click += Handle_ToolButtonClicked;

                TrackButton = CreateButton();
                TrackButton.Text = "\uf0e2";
                TrackButton.Click += Handle_TrackButtonClicked;
                // Hidden until Handle_DrawingViewPropertyChanged reports a selected layer.
                TrackButton.Visibility = ViewStates.Invisible;

                SaveButton = CreateButton();
                SaveButton.Text = "\uf0c7";
                SaveButton.Click += Handle_SaveButtonClicked;

                CloseButton = CreateButton();
                CloseButton.Text = "\uf00d";
                CloseButton.Click += Handle_CloseButtonClicked;

                ColorPickerButton = CreateButton();
                ColorPickerButton.Text = "\uf0c8";
                ColorPickerButton.Click += Handle_ColorPickerButtonClicked;

                TextButton = CreateButton();
                TextButton.Text = "\uf11c";
                TextButton.Click += Handle_TextButtonClicked;
                // Shown only while a text layer is selected.
                TextButton.Visibility = ViewStates.Invisible;

                DrawingView = new DrawingView(Context);
                DrawingView.PropertyChanged += Handle_DrawingViewPropertyChanged;

                ImageView = new ImageView(Context);
                _viewController = new FrameLayout(Context);
                // Insertion order is the z-order: the photo at the bottom, the drawing surface
                // over it and the buttons on top.
                _viewController.AddView(ImageView);
                _viewController.AddView(DrawingView);
                _viewController.AddView(TrackButton);
                _viewController.AddView(ToolButton);
                _viewController.AddView(SaveButton);
                _viewController.AddView(CloseButton);
                _viewController.AddView(ColorPickerButton);
                _viewController.AddView(TextButton);

                // The Update calls and the default tool and color run only after the native
                // control and all buttons exist, because they write into those views.
                SetNativeControl(_viewController);
                SetDrawingViewType(DrawingType.Arrow);
                UpdateTintColor();
                UpdateImage();
                UpdateDrawingColor(Color.Black);
                UpdateBusyState();
                
                e.NewElement.JpegSaveInvoker = SaveIntoJpegAsync;
            }
            else if (e.NewElement != null)
            {
                UpdateTintColor();
                UpdateImage();
                UpdateBusyState();
                e.NewElement.JpegSaveInvoker = SaveIntoJpegAsync;
            }
        }




        /// <summary>
        /// Only tint, file path and busy state are mapped here. Other properties go to the base
        /// renderer.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Core.DrawingView.TintColorProperty.PropertyName)
            {
                UpdateTintColor();
            }
            else if (e.PropertyName == Core.DrawingView.FilePathProperty.PropertyName)
            {
                UpdateImage();
            }
            else if (e.PropertyName == Core.DrawingView.IsBusyProperty.PropertyName)
            {
                UpdateBusyState();
            }
            else
            {
                base.OnElementPropertyChanged(sender, e);
            }
        }

        /// <summary>
        /// Aspect-fits the photo inside the view and gives the drawing surface the same box, so
        /// strokes line up with the picture. For example, with w=1000, h=800 and a 4000×3000 image,
        /// the ratio is 1.333 and w/h is 1.25, so the else branch gives 1000×750 with margin_top
        /// 25.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            var imageView = ImageView;
            if (imageView != null)
            {
                var drawingView = DrawingView;
                if (drawingView != null)
                {
                    int drawableWidth;
                    int drawableHeight;
                    int margin_left;
                    int margin_top;
                    var drawable = imageView.Drawable;
                    if (drawable != null)
                    {
                        var ratio = (float)drawable.IntrinsicWidth / drawable.IntrinsicHeight;
                        if ((float)w / h >= ratio)
                        {
                            drawableWidth = (int)(h * ratio);
                            drawableHeight = h;
                            margin_left = (w - drawableWidth) / 2;
                            margin_top = 0;
                        }
                        else
                        {
                            drawableWidth = w;
                            drawableHeight = (int)(w / ratio);
                            margin_left = 0;
                            margin_top = (h - drawableHeight) / 2;
                        }
                    }
                    else
                    {
                        // With no image yet, both views fill the whole area.
                        margin_left = margin_top = 0;
                        drawableWidth = w;
                        drawableHeight = h;
                    }

                    var frameParams = new FrameLayout.LayoutParams(drawableWidth, drawableHeight);
                    frameParams.SetMargins(margin_left, margin_top, 0, 0);
                    imageView.LayoutParameters = frameParams;
                    // Both views share one LayoutParams object, so they always get identical size
                    // and margins.
                    drawingView.LayoutParameters = frameParams;
                }
            }

            base.OnSizeChanged(w, h, oldw, oldh);
            
            var buttons = ActionButtons;
            for (var index = 0; index < buttons.Length; index++)
            {
                var button = buttons[index];
                var params2 = new FrameLayout.LayoutParams(_buttonSize, _buttonSize);
                params2.LeftMargin = _buttonSpacing;
                // Stacks the buttons upward from the bottom-left corner. At 72 px buttons, 24 px
                // spacing and h=800, index 0 gets top 704 and index 1 gets top 608.
                params2.TopMargin = h - ((_buttonSize + _buttonSpacing) * (index + 1));
                button.LayoutParameters = params2;
            }
        }

        /// <summary>
        /// A corner radius of half the button size turns each square background into a circle
        /// filled with the element's TintColor.
        /// </summary>
        private void UpdateTintColor()
        {
            var color = Element.TintColor.ToAndroid();
            foreach (var btn in ActionButtons)
            {
                if (btn == null)
                {
                    continue;
                }
                var dr = new GradientDrawable();
                dr.SetCornerRadius((float)(_buttonSize / 2));
                dr.SetColor((int)color);
                btn.SetBackground(dr);
            }
        }

        /// <summary>
        /// While busy, every button is disabled and the flag is forwarded to the drawing surface.
        /// Nothing happens without an element.
        /// </summary>
        public void UpdateBusyState()
        {
            var element = Element;
            if (element == null)
            {
                return;
            }
            var isBusy = element.IsBusy;
            var drawingView = DrawingView;
            if (drawingView != null)
            {
                drawingView.IsBusy = isBusy;
            }
            foreach (var item in ActionButtons)
            {
                if (item != null)
                    item.Enabled = !isBusy;
            }
        }

        /// <summary>
        /// The color is applied only when both views exist. The color button's glyph is tinted to
        /// show the current stroke color.
        /// </summary>
        void UpdateDrawingColor(Color color)
        {
            var colorPicker = ColorPickerButton;
            if (colorPicker != null)
            {
                var drawingView = DrawingView;
                if (drawingView != null)
                {
                    colorPicker.SetTextColor(color);
                    drawingView.Color = color;
                }
            }
        }

        void Handle_DrawingViewPropertyChanged (object sender, PropertyChangedEventArgs args)
        {
            // Matched by string name. Both button visibilities are refreshed from the surface's
            // current selection state.
            if (args.PropertyName == "HasSelectedLayer") {
                var drawingView = DrawingView;
                if (drawingView != null) {
                    var trackButton = TrackButton;
                    if (trackButton != null) {
                        trackButton.Visibility = drawingView.HasSelectedLayer ? ViewStates.Visible : ViewStates.Invisible;
                    }
                    var textButton = TextButton;
                    if(textButton != null) {
                        textButton.Visibility = drawingView.HasTextSelectedLayer ? ViewStates.Visible : ViewStates.Invisible;
                    }
                }
            }
            else if (args.PropertyName == "IsEmpty") {
                var drawingView = DrawingView;
                if (drawingView != null) {
                    var element = Element;
                    if (element != null) {
                        // Pushes the surface's emptiness back to the shared element.
                        element.SetIsEmpty(drawingView.IsEmpty);
                    }
                }
            }
        }

        void Handle_TrackButtonClicked(object sender, EventArgs e)
        {
            // Hides the button when Revoke returns true, otherwise leaves it visible.
            TrackButton.Visibility = DrawingView.Revoke() ? ViewStates.Invisible : ViewStates.Visible;
        }

        /// <summary>
        /// Opens a text-entry dialog prefilled with the selected text layer's text. It does nothing
        /// unless a text layer is selected.
        /// </summary>
        void Handle_TextButtonClicked(object sender, EventArgs e)
        {
            var drawingView = DrawingView;
            if (drawingView == null || !drawingView.HasTextSelectedLayer)
            {
                return;
            }
            
            global::Android.Widget.EditText input = new global::Android.Widget.EditText(Context);
            input.Hint = Context.Resources.GetString(Resource.String.drawing_view_dialog_text_placeholder);
            input.Text = drawingView.DrawingText;

            EventHandler<global::Android.Views.View.FocusChangeEventArgs> focusChangeHandler = null;
            // The handler removes itself after the first focus change and posts the keyboard
            // request, so the soft keyboard is asked for once, on a later pass of the UI thread's
            // loop.
            focusChangeHandler = delegate {
                input.FocusChange -= focusChangeHandler;
                input.Post(delegate {
                    (Context.GetSystemService (Context.InputMethodService) as InputMethodManager).ShowSoftInput(input, ShowFlags.Implicit);
                });
            };
            input.FocusChange += focusChangeHandler;

            // Selecting all the existing text lets typing replace it.
            input.SetSelection(0, input.Text.Length);
            input.RequestFocus();

            TextInputLayout layout = new TextInputLayout(Context);
            layout.SetPadding(19.DpToPixels(), 0, 19.DpToPixels(), 0);
            layout.AddView(input);

            var alertDialog = new AlertDialog.Builder(Context);
            var alert = alertDialog.SetTitle(Resource.String.drawing_view_dialog_enter_text).SetView(layout);
            alert.SetPositiveButton(Resource.String.drawing_view_dialog_done, (dialogSender, args) => {
                // An empty entry leaves the layer's current text unchanged.
                if (!string.IsNullOrEmpty(input.Text)) {
                    drawingView.DrawingText = input.Text;
                }
                (dialogSender as AlertDialog)?.Cancel();
            });
            alert.SetNegativeButton(Resource.String.drawing_view_dialog_cancel, (dialogSender, args) => { (dialogSender as AlertDialog)?.Cancel(); });
            Dialog dlg = alert.Create();
            dlg.Show ();
        }

        void Handle_SaveButtonClicked(object sender, EventArgs e)
        {
            Element?.InvokeSave();
        }

        void Handle_CloseButtonClicked (object sender, EventArgs e)
        {
            Element?.InvokeClose();
        }

        async void Handle_ColorPickerButtonClicked(object sender, EventArgs e)
        {
            // Red is the picker's starting color. A null result, such as a cancelled picker, keeps
            // the current color.
            Color? color = await _colorPicker.PickColorAsync(global::Android.Graphics.Color.Red);
            if (color != null)
            {
                UpdateDrawingColor(color.Value);
            }
        }

        async void Handle_ToolButtonClicked (object sender, EventArgs e)
        {
            if (ToolButton == null)
            {
                return;
            }
            
            // Keyed by localized label. Add throws if two labels resolve to the same string, so
            // the resources must stay distinct.
            Dictionary<string, DrawingType> options = new Dictionary<string, DrawingType>();
            options.Add(Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_graffiti), DrawingType.Graffiti);
            options.Add(Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_arrow), DrawingType.Arrow);
            options.Add(Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_line), DrawingType.Line);
            options.Add(Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_ruler_line), DrawingType.RulerLine);
            options.Add(Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_ruler_arrow), DrawingType.RulerArrow);
            options.Add(Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_text), DrawingType.Text);

            // The sheet returns the chosen label. The cancel label isn't a key, so TryGetValue
            // fails and the tool stays as it was.
            var res = await _userDialogs.ActionSheetAsync(null, Context.Resources.GetString(Resource.String.drawing_view_dialog_selection_cancel), null, null, options.Select(option => option.Key).ToArray());
            if (res != null && options.TryGetValue(res, out var type))
            {
                SetDrawingViewType(type);
            }
        }

        void SetDrawingViewType(DrawingType type)
        {
            var drawingView = DrawingView;
            if (drawingView != null)
            {
                var toolButton = ToolButton;
                if (toolButton != null)
                {
                    drawingView.Type = type;
                    // The tool button's glyph follows the selected type through ToolButtonTexts.
                    toolButton.Text = ToolButtonTexts[(int)type];
                }
            }
        }

        void UpdateImage()
        {
            var imageView = ImageView;
            if (imageView != null)
            {
                var element = Element;
                if (element != null)
                {
                    var filePath = element.FilePath;
                    // An empty path keeps whatever image is already shown.
                    if (string.IsNullOrEmpty(filePath))
                    {
                        return;
                    }
                    // Decoding runs off the UI thread because LoadBitmapSafe may scale a large
                    // file. _isDisposed is checked before loading, after loading and again on the
                    // main thread, since disposal can happen at any of those points.
                    Task.Run(() =>
                    {
                        if (_isDisposed)
                        {
                            return;
                        }
                        var loaded = filePath.LoadBitmapSafe();
                        if (_isDisposed)
                        {
                            return;
                        }
                        new Handler(Looper.MainLooper).Post(() =>
                        {
                            if (_isDisposed)
                            {
                                return;
                            }
                            imageView.SetImageBitmap(loaded);
                            // The picture's box is known only now: fit the photo and the drawing surface to it.
                            OnSizeChanged(Width, Height, Width, Height);
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Renders the displayed photo with the drawing on top into the caller's stream as a JPEG.
        /// It throws synchronously when the views or the element are missing, rather than returning
        /// a faulted task.
        /// </summary>
        Task SaveIntoJpegAsync (Stream stream, float compressionQuality)
        {
            var drawingView = DrawingView;
            if (drawingView != null) {
                var imageView = ImageView;
                if (imageView != null && Element != null) {
                    return Task.Run (() => {
                        // Expects the ImageView's drawable to be the BitmapDrawable set through
                        // SetImageBitmap in UpdateImage.
                        var drawable = ((BitmapDrawable)imageView.Drawable).Bitmap;
                        // A mutable copy keeps the displayed bitmap untouched while the drawing is
                        // rendered onto it.
                        var bitmap = drawable.Copy (drawable.GetConfig (), true);

                        bitmap = drawingView.RenderIntoImage (bitmap);

                        // compressionQuality is a 0 to 1 fraction scaled to JPEG quality; 0.8
                        // becomes 80.
                        bitmap.Compress (Bitmap.CompressFormat.Jpeg, (int)(100 * compressionQuality), stream);
                        // Only the rendered bitmap is disposed. The stream stays open and belongs
                        // to the caller.
                        bitmap.Dispose ();
                    });
                }
            }
            throw new InvalidOperationException ("DrawingView is disposed!");
        }
    }
}
