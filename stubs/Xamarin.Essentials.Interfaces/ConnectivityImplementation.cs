// Stand-in for Xamarin.Essentials.Implementation.ConnectivityImplementation, written from the app's calls.
// The network state is the device stand-in's: it sets it through SetNetwork.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class ConnectivityImplementation : IConnectivity
    {
        static readonly object sLock = new object();
        static readonly List<WeakReference<ConnectivityImplementation>> sInstances = new List<WeakReference<ConnectivityImplementation>>();
        static NetworkAccess sNetworkAccess = NetworkAccess.Internet;
        static ConnectionProfile[] sProfiles = { ConnectionProfile.WiFi };

        public ConnectivityImplementation()
        {
            lock (sLock)
            {
                sInstances.RemoveAll(r => !r.TryGetTarget(out _));
                sInstances.Add(new WeakReference<ConnectivityImplementation>(this));
            }
        }

        public IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                lock (sLock)
                {
                    return sProfiles;
                }
            }
        }

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Sets the device's network. Only the device stand-in calls this. When the state differs
        /// from the current one, ConnectivityChanged is raised on every live instance, on the
        /// calling thread. Offline is NetworkAccess.None with no profiles. At start the network is
        /// Internet over WiFi.
        /// </summary>
        public static void SetNetwork(NetworkAccess access, IEnumerable<ConnectionProfile> profiles)
        {
            var newProfiles = (profiles ?? Enumerable.Empty<ConnectionProfile>()).ToArray();
            List<ConnectivityImplementation> listeners;
            lock (sLock)
            {
                if (access == sNetworkAccess && newProfiles.SequenceEqual(sProfiles))
                {
                    return;
                }

                sNetworkAccess = access;
                sProfiles = newProfiles;
                listeners = new List<ConnectivityImplementation>();
                sInstances.RemoveAll(r => !r.TryGetTarget(out _));
                foreach (var reference in sInstances)
                {
                    if (reference.TryGetTarget(out var instance))
                    {
                        listeners.Add(instance);
                    }
                }
            }

            var args = new ConnectivityChangedEventArgs(access, newProfiles);
            foreach (var instance in listeners)
            {
                instance.ConnectivityChanged?.Invoke(instance, args);
            }
        }
    }
}
