// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A web view keeps what it was asked to show (URL or HTML) and tells its client of page loads; no page
// is rendered. A link the page would follow goes through the client's ShouldOverrideUrlLoading
// (NavigateFromPage, for the device stand-in).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    public interface IWebResourceRequest : IJavaObject, Java.Interop.IJavaPeerable
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
        bool IsRedirect { get; }
        bool HasGesture { get; }
        string Method { get; }
        IDictionary<string, string> RequestHeaders { get; }
    }

    sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(Android.Net.Uri url, bool hasGesture)
        {
            Url = url;
            HasGesture = hasGesture;
        }

        public Android.Net.Uri Url { get; }
        /// <summary>
        /// These are fixed values: every request is main-frame, never a redirect, and a GET with no
        /// headers, whatever the navigation. Android reports the real ones.
        /// </summary>
        public bool IsForMainFrame => true;
        public bool IsRedirect => false;
        public bool HasGesture { get; }
        public string Method => "GET";
        public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings()
        {
        }

        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowFileAccess { get; set; } = true;
        public bool AllowContentAccess { get; set; } = true;
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        /// <summary>
        /// This is a fixed agent string, and assigning null or "" keeps that value here. Android
        /// falls back to its default agent instead.
        /// </summary>
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 11; Android SDK built for x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/83.0.4103.106 Mobile Safari/537.36";
        public string DefaultTextEncodingName { get; set; } = "UTF-8";
    }

    public class WebViewClient : Java.Lang.Object
    {
        public WebViewClient()
        {
        }

        protected WebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        /// <summary>By default asks the older overload with the request's URL, as Android does.</summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
#pragma warning disable 618
            return ShouldOverrideUrlLoading(view, request?.Url?.ToString());
#pragma warning restore 618
        }

        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public WebChromeClient()
        {
        }

        protected WebChromeClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class WebView : ViewGroup
    {
        readonly List<string> _history = new List<string>();
        int _index = -1;
        WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context)
        {
            Focusable = true;
            FocusableInTouchMode = true;
        }

        public WebView(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
        }

        protected WebView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient => _client;

        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>The URL shown (for loaded HTML, its base URL or "about:blank").</summary>
        public string Url => _index >= 0 ? _history[_index] : null;

        public string Title { get; private set; }

        /// <summary>The HTML given to LoadData/LoadDataWithBaseURL, if that is what is shown.</summary>
        public string LoadedData { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void LoadUrl(string url) => LoadUrl(url, null);

        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            // The extra headers are ignored; Android sends them with the request.
            LoadedData = null;
            Navigate(url);
        }

        public void LoadData(string data, string mimeType, string encoding)
        {
            LoadedData = data;
            Navigate("about:blank");
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            // mimeType, encoding and historyUrl are ignored here. Android uses historyUrl as the
            // history entry for the page.
            LoadedData = data;
            Navigate(baseUrl ?? "about:blank");
        }

        /// <summary>A link followed from the page: the client may take it (ShouldOverrideUrlLoading); otherwise it loads. Returns whether it loaded.</summary>
        public bool NavigateFromPage(string url)
        {
            if (_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(Android.Net.Uri.Parse(url), true)))
            {
                return false;
            }

            LoadedData = null;
            Navigate(url);
            return true;
        }

        void Navigate(string url)
        {
            if (_index < _history.Count - 1)
            {
                _history.RemoveRange(_index + 1, _history.Count - _index - 1);
            }

            _history.Add(url);
            _index = _history.Count - 1;
            // The title is the URL itself; Android takes it from the loaded page.
            Title = url;
            // OnPageStarted runs before the load call returns, and OnPageFinished is posted to run
            // after it. On Android both come later, from the actual load.
            _client.OnPageStarted(this, url, null);
            Post(() => _client.OnPageFinished(this, url));
        }

        public bool CanGoBack() => _index > 0;

        public bool CanGoForward() => _index < _history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
            {
                _index--;
                _client.OnPageStarted(this, Url, null);
                Post(() => _client.OnPageFinished(this, Url));
            }
        }

        public void GoForward()
        {
            if (CanGoForward())
            {
                _index++;
                _client.OnPageStarted(this, Url, null);
                Post(() => _client.OnPageFinished(this, Url));
            }
        }

        public void Reload()
        {
            if (Url != null)
            {
                _client.OnPageStarted(this, Url, null);
                Post(() => _client.OnPageFinished(this, Url));
            }
        }

        public void StopLoading()
        {
        }

        /// <summary>No script runs here; the callback gets "null", as for a script without a result.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (resultCallback != null)
            {
                Post(() => resultCallback.OnReceiveValue(new Java.Lang.String("null")));
            }
        }
    }

    public interface IValueCallback : IJavaObject, Java.Interop.IJavaPeerable
    {
        void OnReceiveValue(Java.Lang.Object value);
    }
}
