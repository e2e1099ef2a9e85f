// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// java.io readers over .NET text readers.
using System.IO;

namespace Java.IO
{
    public abstract class Reader : Java.Lang.Object
    {
        internal abstract TextReader TextReader { get; }

        public virtual int Read() => TextReader.Read();

        public virtual bool Ready() => TextReader.Peek() >= 0;

        public virtual void Close() => TextReader.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                TextReader.Dispose();
            }

            base.Dispose(disposing);
        }
    }

    public class InputStreamReader : Reader
    {
        readonly StreamReader _reader;

        public InputStreamReader(Stream @in)
        {
            _reader = new StreamReader(@in);
        }

        internal override TextReader TextReader => _reader;
    }

    public class BufferedReader : Reader
    {
        readonly Reader _in;

        public BufferedReader(Reader @in)
        {
            _in = @in;
        }

        internal override TextReader TextReader => _in.TextReader;

        /// <summary>The next line without its end, or null at the end of the stream.</summary>
        public virtual string ReadLine() => TextReader.ReadLine();

        public override void Close() => _in.Close();
    }
}
