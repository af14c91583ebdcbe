/*
 * Contract with a single method, deviceDetails, that returns a string.
 */
namespace ReliefCenetersApp.Interface
{
    public interface IDeviceInfo
    {
        string deviceDetails();
    }
}
