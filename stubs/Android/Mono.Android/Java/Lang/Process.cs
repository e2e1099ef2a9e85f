// Part of the Android host stand-in (Mono.Android), written from the app's calls.
// java.lang.ProcessBuilder / Process over System.Diagnostics.Process. A program that does not exist on
// this machine (e.g. /system/bin/getprop) fails with an IOException as on Java.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Java.Lang
{
    public class ProcessBuilder : Object
    {
        List<string> _command = new List<string>();
        bool _redirectErrorStream;

        public ProcessBuilder(params string[] command)
        {
            _command.AddRange(command ?? Array.Empty<string>());
        }

        public ProcessBuilder Command(params string[] command)
        {
            _command = new List<string>(command ?? Array.Empty<string>());
            return this;
        }

        public ProcessBuilder Command(IList<string> command)
        {
            _command = new List<string>(command ?? Array.Empty<string>());
            return this;
        }

        public ProcessBuilder RedirectErrorStream(bool redirectErrorStream)
        {
            _redirectErrorStream = redirectErrorStream;
            return this;
        }

        public Process Start()
        {
            if (_command.Count == 0)
            {
                // Java's ProcessBuilder.start throws IndexOutOfBoundsException for an empty
                // command, while this stub throws .NET's IndexOutOfRangeException instead.
                throw new IndexOutOfRangeException("The command is empty.");
            }

            var info = new System.Diagnostics.ProcessStartInfo(_command[0])
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
            };
            foreach (var argument in _command.Skip(1))
            {
                info.ArgumentList.Add(argument);
            }

            try
            {
                return new Process(System.Diagnostics.Process.Start(info), _redirectErrorStream);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new Java.IO.IOException("Cannot run program \"" + _command[0] + "\": error=" + e.NativeErrorCode + ", " + e.Message);
            }
        }
    }

    public class Process : Object
    {
        readonly System.Diagnostics.Process _process;
        readonly Stream _input;

        internal Process(System.Diagnostics.Process process, bool redirectErrorStream)
        {
            _process = process;
            // With Java's redirectErrorStream both outputs share one pipe and interleave as the
            // child writes them, but here all of standard output is read first, then standard
            // error.
            if (redirectErrorStream)
            {
                // Standard error follows standard output in the one stream.
                _input = new MergedStream(process);
            }
            else
            {
                _input = process.StandardOutput.BaseStream;
            }
        }

        public Stream InputStream => _input;

        /// <summary>
        /// Java returns a null input stream here once error is redirected, but this stub still
        /// hands out standard error, which MergedStream also reads.
        /// </summary>
        public Stream ErrorStream => _process.StandardError.BaseStream;

        public Stream OutputStream => _process.StandardInput.BaseStream;

        public int WaitFor()
        {
            _process.WaitForExit();
            return _process.ExitCode;
        }

        public int ExitValue() => _process.HasExited ? _process.ExitCode : throw new IllegalStateException("process hasn't exited");

        public void Destroy()
        {
            try
            {
                if (!_process.HasExited)
                {
                    // Kill(true) ends the whole process tree, whereas Java's destroy targets only
                    // the process itself.
                    _process.Kill(true);
                }
            }
            catch (InvalidOperationException)
            {
            }

            _process.Dispose();
        }

        sealed class MergedStream : Stream
        {
            readonly System.Diagnostics.Process _process;
            Stream _current;
            bool _onError;

            public MergedStream(System.Diagnostics.Process process)
            {
                _process = process;
                _current = process.StandardOutput.BaseStream;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = _current.Read(buffer, offset, count);
                if (read == 0 && !_onError)
                {
                    _onError = true;
                    _current = _process.StandardError.BaseStream;
                    read = _current.Read(buffer, offset, count);
                }

                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
