using System.Threading.Tasks;

namespace ReliefCenetersApp.Interface
{
    /// <summary>
    /// GetCameraPermissionAsync and GetLocationPermissionAsync return bool, not a Task, despite
    /// their names.
    /// </summary>
    public interface IPermissions
    {
        bool GetCameraPermissionAsync();
        Task SetCameraPermissionAsync();
        bool GetLocationPermissionAsync();
        Task<bool> SetLocationPermissionAsync();
    }
}
