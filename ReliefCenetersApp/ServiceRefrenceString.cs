/*
 * Holds the relief service base URL, taken from RELIEF_SERVICE_URL when that variable is set.
 */
namespace ReliefCenetersApp
{
   public  class ServiceRefrenceString
    {

        public string ServiceURL = System.Environment.GetEnvironmentVariable("RELIEF_SERVICE_URL") ?? "http://reliefservice.example/api/ReliefCenter/";
        public ServiceRefrenceString()
        {
        }
    }
   
}
