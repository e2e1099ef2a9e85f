/*
 * Builds one CancellationToken from an optional Android CancellationSignal and an optional
 * timeout, picking one of four cases depending on which arguments are given.
 */
using System;
using System.Threading;
using Android.OS;
using MvvmCross;

namespace ValriVio.Droid.Helpers
{
    [Preserve(AllMembers = true)]
    public static class XamarinCancellationSignal
    {
        public static CancellationToken CreateToken(CancellationSignal signal = null, TimeSpan? timeout = null)
        {
            if (signal != null && timeout.HasValue)
            {
                var cts = new CancellationSignalListener();
                signal.SetOnCancelListener(cts);
                // The linked source cancels on whichever comes first: with a 30 second timeout,
                // the token cancels at 30 seconds unless the signal fires earlier.
                var loc = CancellationTokenSource.CreateLinkedTokenSource(cts.Token);
                loc.CancelAfter(timeout.Value);
                return loc.Token;
            }

            if (signal != null)
            {
                var cts = new CancellationSignalListener();
                signal.SetOnCancelListener(cts);
                return cts.Token;
            }

            if (timeout.HasValue)
            {
                var cts = new CancellationTokenSource();
                cts.CancelAfter(timeout.Value);
                return cts.Token;
            }

            // With neither argument the token can never be canceled.
            return CancellationToken.None;
        }
    }
}
