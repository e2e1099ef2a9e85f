// Stand-in for Xamarin.Essentials.Interfaces: the service interfaces, written from the app's calls.
// The value types (ConnectionProfile, Permissions, FileResult, ...) come from the served Xamarin.Essentials.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials.Interfaces
{
    /// <summary>The device's network state.</summary>
    public interface IConnectivity
    {
        /// <summary>The active connections; empty when offline.</summary>
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

        /// <summary>Raised when the network state changes.</summary>
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    /// <summary>Values kept across app starts, by key.</summary>
    public interface IPreferences
    {
        bool ContainsKey(string key);
        void Remove(string key);

        string Get(string key, string defaultValue);
        bool Get(string key, bool defaultValue);
        int Get(string key, int defaultValue);
        long Get(string key, long defaultValue);

        void Set(string key, string value);
        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, long value);

        /// <summary>Reads from the named store; null or empty names the default store.</summary>
        string Get(string key, string defaultValue, string sharedName);
        /// <summary>Writes to the named store; null or empty names the default store.</summary>
        void Set(string key, string value, string sharedName);
    }

    /// <summary>Runtime permissions.</summary>
    public interface IPermissions
    {
        Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
        Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new();
    }

    /// <summary>Picks or takes a photo; completes with null when cancelled.</summary>
    public interface IMediaPicker
    {
        Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null);
        Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null);
    }
}
