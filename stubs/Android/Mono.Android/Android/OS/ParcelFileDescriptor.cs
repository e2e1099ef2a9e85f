// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// A ParcelFileDescriptor is an open file. With a close listener, Close runs the listener on the given
// handler's looper, as Android does when the other side closes the descriptor.
using System;
using System.IO;
using Android.Runtime;

namespace Android.OS
{
    [Flags]
    public enum ParcelFileMode
    {
        WorldReadable = 0x00000001,
        WorldWritable = 0x00000002,
        Append = 0x02000000,
        Truncate = 0x04000000,
        Create = 0x08000000,
        ReadOnly = 0x10000000,
        WriteOnly = 0x20000000,
        ReadWrite = 0x30000000,
    }

    public class ParcelFileDescriptor : Java.Lang.Object, IParcelable
    {
        readonly string _path;
        readonly FileStream _stream;
        readonly Handler _handler;
        readonly IOnCloseListener _listener;
        int _closed;

        ParcelFileDescriptor(string path, FileStream stream, Handler handler, IOnCloseListener listener)
        {
            _path = path;
            _stream = stream;
            _handler = handler;
            _listener = listener;
        }

        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode) => Open(file, mode, null, null);

        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode, Handler handler, IOnCloseListener listener)
        {
            if (listener != null && handler == null)
            {
                throw new Java.Lang.IllegalArgumentException("Handler must not be null");
            }

            var path = file.AbsolutePath;
            // A mode with none of the access bits opens read-only here, unlike Android, which
            // throws IllegalArgumentException.
            var access = (mode & ParcelFileMode.ReadWrite) == ParcelFileMode.ReadWrite ? FileAccess.ReadWrite
                : (mode & ParcelFileMode.WriteOnly) != 0 ? FileAccess.Write
                : FileAccess.Read;
            bool create = (mode & ParcelFileMode.Create) != 0;
            FileMode fileMode;
            if ((mode & ParcelFileMode.Truncate) != 0)
            {
                fileMode = create ? FileMode.Create : FileMode.Truncate;
            }
            else if ((mode & ParcelFileMode.Append) != 0 && access == FileAccess.Write)
            {
                fileMode = create ? FileMode.Append : FileMode.Open;
            }
            else
            {
                fileMode = create ? FileMode.OpenOrCreate : FileMode.Open;
            }

            try
            {
                var stream = new FileStream(path, fileMode, access, FileShare.ReadWrite | FileShare.Delete);
                // Append here only moves the position to the end once, at opening, and not at all
                // for read-write with Create; Android opens with O_APPEND, so every write goes to
                // the end.
                if ((mode & ParcelFileMode.Append) != 0 && fileMode == FileMode.Open)
                {
                    stream.Seek(0, SeekOrigin.End);
                }

                return new ParcelFileDescriptor(path, stream, handler, listener);
            }
            catch (System.Exception e) when (e is System.IO.FileNotFoundException || e is DirectoryNotFoundException)
            {
                throw new Java.IO.FileNotFoundException(path + ": open failed: ENOENT (No such file or directory)");
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                throw new Java.IO.FileNotFoundException(path + ": open failed: " + e.Message);
            }
        }

        /// <summary>Parses "r", "w", "wt", "wa", "rw" or "rwt" as Android does.</summary>
        public static ParcelFileMode ParseMode(string mode)
        {
            switch (mode)
            {
                case "r":
                    return ParcelFileMode.ReadOnly;
                case "w":
                case "wt":
                    return ParcelFileMode.WriteOnly | ParcelFileMode.Create | ParcelFileMode.Truncate;
                case "wa":
                    return ParcelFileMode.WriteOnly | ParcelFileMode.Create | ParcelFileMode.Append;
                case "rw":
                    return ParcelFileMode.ReadWrite | ParcelFileMode.Create;
                case "rwt":
                    return ParcelFileMode.ReadWrite | ParcelFileMode.Create | ParcelFileMode.Truncate;
                default:
                    throw new Java.Lang.IllegalArgumentException("Bad mode '" + mode + "'");
            }
        }

        /// <summary>
        /// The size is read by path, so a file deleted or replaced after opening throws or gives
        /// the new file's size, unlike Android, which stats the open descriptor.
        /// </summary>
        public long StatSize => _closed != 0 ? -1 : new FileInfo(_path).Length;

        internal string FilePath => _path;

        /// <summary>A stream over the open file; disposing it closes the descriptor (as the auto-close streams do).</summary>
        internal Stream CreateAutoCloseStream() => new AutoCloseStream(this);

        public void Close() => CloseCore(null);

        public void CloseWithError(string msg) => CloseCore(new Java.IO.IOException(msg));

        void CloseCore(Java.IO.IOException error)
        {
            if (System.Threading.Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }

            _stream.Dispose();
            if (_listener != null)
            {
                var listener = _listener;
                _handler.Post(() => listener.OnClose(error));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }

            base.Dispose(disposing);
        }

        public interface IOnCloseListener : IJavaObject, Java.Interop.IJavaPeerable
        {
            void OnClose(Java.IO.IOException e);
        }

        public class CloseEventArgs : EventArgs
        {
            public CloseEventArgs(Java.IO.IOException e)
            {
                Event = e;
            }

            /// <summary>The error the descriptor was closed with, or null for a normal close.</summary>
            public Java.IO.IOException Event { get; }
        }

        sealed class AutoCloseStream : Stream
        {
            readonly ParcelFileDescriptor _owner;

            public AutoCloseStream(ParcelFileDescriptor owner)
            {
                _owner = owner;
            }

            Stream Inner => _owner._stream;

            public override bool CanRead => Inner.CanRead;
            public override bool CanSeek => Inner.CanSeek;
            public override bool CanWrite => Inner.CanWrite;
            public override long Length => Inner.Length;
            public override long Position { get => Inner.Position; set => Inner.Position = value; }
            public override void Flush() => Inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => Inner.Read(buffer, offset, count);
            public override int Read(Span<byte> buffer) => Inner.Read(buffer);
            public override System.Threading.Tasks.ValueTask<int> ReadAsync(Memory<byte> buffer, System.Threading.CancellationToken cancellationToken = default) => Inner.ReadAsync(buffer, cancellationToken);
            public override System.Threading.Tasks.Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken) => Inner.ReadAsync(buffer, offset, count, cancellationToken);
            public override long Seek(long offset, SeekOrigin origin) => Inner.Seek(offset, origin);
            public override void SetLength(long value) => Inner.SetLength(value);
            public override void Write(byte[] buffer, int offset, int count) => Inner.Write(buffer, offset, count);
            public override void Write(ReadOnlySpan<byte> buffer) => Inner.Write(buffer);
            public override System.Threading.Tasks.ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, System.Threading.CancellationToken cancellationToken = default) => Inner.WriteAsync(buffer, cancellationToken);
            public override System.Threading.Tasks.Task WriteAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken) => Inner.WriteAsync(buffer, offset, count, cancellationToken);
            public override System.Threading.Tasks.Task FlushAsync(System.Threading.CancellationToken cancellationToken) => Inner.FlushAsync(cancellationToken);

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    try
                    {
                        Inner.Flush();
                    }
                    catch (ObjectDisposedException)
                    {
                    }

                    _owner.Close();
                }

                base.Dispose(disposing);
            }
        }
    }
}
