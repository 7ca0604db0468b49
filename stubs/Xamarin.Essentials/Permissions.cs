// Stand-in for the Xamarin.Essentials package: the host grants location permission.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        /// <summary>
        /// Gives Granted at once without asking anyone, unlike Xamarin.Essentials, which reads the
        /// platform's real permission status.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : LocationWhenInUse
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : LocationWhenInUse
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public class LocationWhenInUse
        {
        }
    }

    public enum PermissionStatus
    {
        Granted
    }
}
