/*
 * Turns an Android CancellationSignal's cancel callback into a .NET CancellationToken: register
 * the instance as the signal's listener and hand out Token. The delay constructors also cancel the
 * token on their own once the delay elapses.
 */
using System;
using System.Threading;
using Android.OS;
using Java.Interop;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public class CancellationSignalListener : Java.Lang.Object, CancellationSignal.IOnCancelListener
    {
        private readonly CancellationTokenSource _cts;
        public CancellationToken Token => _cts.Token;

        public CancellationSignalListener()
        {
            _cts = new CancellationTokenSource();
        }

        public CancellationSignalListener(int millisecondsDelay)
        {
            _cts = new CancellationTokenSource(millisecondsDelay);
        }

        public CancellationSignalListener(TimeSpan delay)
        {
            _cts = new CancellationTokenSource(delay);
        }

        public void OnCancel()
        {
            // The check skips a second Cancel when the delay has already fired.
            if (!_cts.IsCancellationRequested)
                _cts.Cancel();
        }
    }
}
