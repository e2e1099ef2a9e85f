// Stand-in for Xamarin.Essentials.Implementation.PermissionsImplementation, written from the app's calls.
// The device grants every permission the app asks for.
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Xamarin.Essentials.Implementation
{
    public class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Permissions.BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }
}
