using System.Threading.Tasks;

namespace ReliefCenetersApp.Interface
{
    /// <summary>
    /// Platform checks (Get) and requests (Set) for the camera and location permissions.
    /// </summary>
    public interface IPermissions
    {
        bool GetCameraPermission();
        Task SetCameraPermissionAsync();
        bool GetLocationPermission();
        Task<bool> SetLocationPermissionAsync();
    }
}
