// Part of the Android host stand-in (Mono.Android), written from the app's calls.
using Java.Lang;

namespace Java.IO
{
    /// <summary>
    /// Derives straight from Throwable here; Mono.Android's IOException derives from
    /// Java.Lang.Exception.
    /// </summary>
    public class IOException : Throwable
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }

        public IOException(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException()
        {
        }

        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Java.Lang
{
    public class NullPointerException : Throwable
    {
        public NullPointerException()
        {
        }

        public NullPointerException(string message) : base(message)
        {
        }
    }
}
