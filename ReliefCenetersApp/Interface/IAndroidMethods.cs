/*
 * Contract with a void CloseApp method and an awaitable int-returning EnableGPSIfNot method.
 */
using System.Threading.Tasks;

namespace ReliefCenetersApp.Interface
{
    public interface IAndroidMethods
    {
        void CloseApp();
        Task<int> EnableGPSIfNot();
    }
}
