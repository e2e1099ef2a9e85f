// Stand-in for Xamarin.Forms.Platform.Android: the WebView renderer and its client, written from the app's calls
// (the app's web view renderer derives from it, gives its own FormsWebViewClient subclass through
// GetWebViewClient and overrides both ShouldOverrideUrlLoading). The element's source is loaded into the
// Android WebView; navigations send the element's Navigating (which may cancel them) and Navigated events,
// and a link followed in the page goes through the client first.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Webkit;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        public const string AssetBaseUrl = "file:///android_asset/";

        WebNavigationEvent _eventState = WebNavigationEvent.NewPage;
        bool _ignoreSourceChanges;

        public WebViewRenderer(Context context) : base(context)
        {
        }

        internal IWebViewController ElementController => Element;

        internal bool IgnoreSourceChanges
        {
            get => _ignoreSourceChanges;
            set => _ignoreSourceChanges = value;
        }

        internal WebNavigationEvent CurrentNavigationEvent => _eventState;

        protected override AWebView CreateNativeControl() => new AWebView(Context);

        protected virtual WebViewClient GetWebViewClient() => new FormsWebViewClient(this);

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                var old = (IWebViewController)e.OldElement;
                old.GoBackRequested -= OnGoBackRequested;
                old.GoForwardRequested -= OnGoForwardRequested;
                old.ReloadRequested -= OnReloadRequested;
            }

            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                var webView = CreateNativeControl();
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                // This stub sets only a WebViewClient. Xamarin.Forms also gives the web view a
                // FormsWebChromeClient here.
                webView.SetWebViewClient(GetWebViewClient());
                SetNativeControl(webView);
            }

            var controller = (IWebViewController)e.NewElement;
            controller.GoBackRequested += OnGoBackRequested;
            controller.GoForwardRequested += OnGoForwardRequested;
            // Unlike Xamarin.Forms, this stub does not subscribe to the element's JavaScript
            // evaluation requests. Eval and EvaluateJavaScriptAsync calls are not passed to the
            // native web view.
            controller.ReloadRequested += OnReloadRequested;
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == WebView.SourceProperty.PropertyName && !_ignoreSourceChanges)
            {
                Load();
            }
        }

        void Load()
        {
            _eventState = WebNavigationEvent.NewPage;
            Element.Source?.Load(this);
            UpdateCanGoBackForward();
        }

        public virtual void LoadHtml(string html, string baseUrl)
        {
            _eventState = WebNavigationEvent.NewPage;
            Control.LoadDataWithBaseURL(baseUrl ?? AssetBaseUrl, html, "text/html", "UTF-8", null);
        }

        public virtual void LoadUrl(string url)
        {
            if (!SendNavigatingCanceled(url))
            {
                _eventState = WebNavigationEvent.NewPage;
                Control.LoadUrl(url);
            }
        }

        /// <summary>Sends the element's Navigating event; true when the navigation is cancelled.</summary>
        public bool SendNavigatingCanceled(string url)
        {
            if (Element == null || string.IsNullOrWhiteSpace(url))
            {
                return true;
            }

            if (url == AssetBaseUrl)
            {
                return false;
            }

            var args = new WebNavigatingEventArgs(_eventState, new UrlWebViewSource { Url = url }, url);
            ElementController.SendNavigating(args);
            UpdateCanGoBackForward();
            return args.Cancel;
        }

        public void UpdateCanGoBackForward()
        {
            if (Element == null || Control == null)
            {
                return;
            }

            ElementController.CanGoBack = Control.CanGoBack();
            ElementController.CanGoForward = Control.CanGoForward();
        }

        void OnGoBackRequested(object sender, EventArgs e)
        {
            if (Control.CanGoBack())
            {
                _eventState = WebNavigationEvent.Back;
                Control.GoBack();
            }

            UpdateCanGoBackForward();
        }

        void OnGoForwardRequested(object sender, EventArgs e)
        {
            if (Control.CanGoForward())
            {
                _eventState = WebNavigationEvent.Forward;
                Control.GoForward();
            }

            UpdateCanGoBackForward();
        }

        void OnReloadRequested(object sender, EventArgs e)
        {
            _eventState = WebNavigationEvent.Refresh;
            Control.Reload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                var controller = (IWebViewController)Element;
                controller.GoBackRequested -= OnGoBackRequested;
                controller.GoForwardRequested -= OnGoForwardRequested;
                controller.ReloadRequested -= OnReloadRequested;
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The client Forms gives its web views: a link the page follows sends Navigating (cancelled when the
    /// element cancels it); a finished page becomes the element's source and sends Navigated.
    /// </summary>
    public class FormsWebViewClient : WebViewClient
    {
        WebViewRenderer _renderer;
        /// <summary>
        /// This field is only ever set to Success in this stub, so Navigated always reports
        /// Success. Xamarin.Forms also overrides OnReceivedError to record a failed or timed-out
        /// load.
        /// </summary>
        WebNavigationResult _navigationResult = WebNavigationResult.Success;

        public FormsWebViewClient(WebViewRenderer renderer)
        {
            _renderer = renderer ?? throw new ArgumentNullException(nameof(renderer));
        }

        protected FormsWebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Obsolete("ShouldOverrideUrlLoading(view,url) is obsolete as of version 4.0.0. This method was deprecated in API level 24.")]
        public override bool ShouldOverrideUrlLoading(AWebView view, string url) => SendNavigatingCanceled(url);

        public override bool ShouldOverrideUrlLoading(AWebView view, IWebResourceRequest request) =>
            SendNavigatingCanceled(request?.Url?.ToString());

        public override void OnPageStarted(AWebView view, string url, Bitmap favicon)
        {
            if (_renderer?.Element == null || string.IsNullOrWhiteSpace(url) || url == WebViewRenderer.AssetBaseUrl)
            {
                return;
            }

            _navigationResult = WebNavigationResult.Success;
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(AWebView view, string url)
        {
            if (_renderer?.Element == null || url == WebViewRenderer.AssetBaseUrl)
            {
                return;
            }

            var source = new UrlWebViewSource { Url = url };
            _renderer.IgnoreSourceChanges = true;
            ((IElementController)_renderer.Element).SetValueFromRenderer(WebView.SourceProperty, source);
            _renderer.IgnoreSourceChanges = false;

            var args = new WebNavigatedEventArgs(_renderer.CurrentNavigationEvent, source, url, _navigationResult);
            _renderer.ElementController.SendNavigated(args);
            _renderer.UpdateCanGoBackForward();
            base.OnPageFinished(view, url);
        }

        bool SendNavigatingCanceled(string url) => _renderer?.SendNavigatingCanceled(url) ?? false;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _renderer = null;
            }

            base.Dispose(disposing);
        }
    }
}
