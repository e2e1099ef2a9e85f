/*
 * Keeps a web view on local content by cancelling navigation to other pages. Both
 * ShouldOverrideUrlLoading overloads return true, which stops the WebView from loading the
 * address, for non-file addresses that do not mention a .jpeg, .jpg, .png or .css extension.
 * Everything else is left to the Forms client.
 */
using System;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms.Platform.Android;
using MvvmCross;
using WebViewClient = Android.Webkit.WebViewClient;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ValriVio.UI.Views.LocalWebView), typeof(ValriVio.Droid.Renderers.LocalWebViewRenderer))]

namespace ValriVio.Droid.Renderers
{
    [Preserve( AllMembers = true )]
    public class LocalWebViewRenderer : WebViewRenderer
    {
        public LocalWebViewRenderer(Context context) : base(context) {}

        protected override WebViewClient GetWebViewClient()
        {
            return new ExtendedWebViewClient(this);
        }

        [Preserve( AllMembers = true )]
        public class ExtendedWebViewClient : Xamarin.Forms.Platform.Android.FormsWebViewClient
        {
            public ExtendedWebViewClient( WebViewRenderer renderer) : base(renderer) { }
            protected ExtendedWebViewClient( IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer ) : base( javaReference, transfer ) { }

            [Obsolete]
            public override bool ShouldOverrideUrlLoading( WebView view, string url ) {
                if ( url != null && !url.StartsWith( "file://", System.StringComparison.InvariantCulture ) && !url.Contains( ".jpeg", System.StringComparison.InvariantCultureIgnoreCase ) && !url.Contains( ".jpg", System.StringComparison.InvariantCultureIgnoreCase ) && !url.Contains( ".png", System.StringComparison.InvariantCultureIgnoreCase ) && !url.Contains( ".css", System.StringComparison.InvariantCultureIgnoreCase ) ) {
                    return true;
                }

                return base.ShouldOverrideUrlLoading( view, url );
            }

            public override bool ShouldOverrideUrlLoading( WebView view, IWebResourceRequest request ) {

                // The request overload compares the scheme and tests only the encoded path, so an
                // extension that appears only in the query string does not count; a null request,
                // URL or path goes to the base client.
                if ( request?.Url != null && request.Url.Scheme != "file" ) {
                    string path = request.Url.EncodedPath;
                    if(path is null)
                    {
                        return base.ShouldOverrideUrlLoading( view, request );
                    }

                    if(!path.Contains( ".jpeg", System.StringComparison.InvariantCultureIgnoreCase ) &&
                       !path.Contains( ".jpg", System.StringComparison.InvariantCultureIgnoreCase ) &&
                       !path.Contains( ".png", System.StringComparison.InvariantCultureIgnoreCase ) &&
                       !path.Contains( ".css", System.StringComparison.InvariantCultureIgnoreCase ))
                    {
                        //Don't need to to load anything, user needs to open / download file to see it
                        return true;
                    }
                }

                return base.ShouldOverrideUrlLoading( view, request );
            }
        }
    }
}
