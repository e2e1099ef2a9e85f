// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// Android.Media is only imported by the app (DrawingViewRenderer); this one type keeps the namespace.
namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        public ExifInterface(string filename)
        {
            FileName = filename;
        }

        internal string FileName { get; }
    }
}
