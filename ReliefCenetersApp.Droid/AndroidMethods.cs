/*
 * Android side of two platform calls, registered with the Xamarin.Forms DependencyService: one
 * ends the app's own process, the other opens the system location settings when no usable location
 * provider is switched on.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Widget;
using ReliefCenetersApp.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(ReliefCenetersApp.Droid.AndroidMethods))]
namespace ReliefCenetersApp.Droid
{
    public class AndroidMethods : IAndroidMethods
    {

        public void CloseApp()
        {
            int id = Android.OS.Process.MyPid();
            // Killing the current process ends the app at once, without going through the usual
            // activity shutdown callbacks.
            Android.OS.Process.KillProcess(id);
        }

        public async Task<int> EnableGPSIfNot()
        {
            Android.Locations.Criteria criteria = new Android.Locations.Criteria
            {
                Accuracy = Android.Locations.Accuracy.Coarse,
                PowerRequirement = Android.Locations.Power.High
            };
            var locationManager = (Android.Locations.LocationManager)Xamarin.Forms.Forms.Context.GetSystemService(global::Android.Content.Context.LocationService);
            // With enabledOnly true, only providers that are switched on count, so null or
            // "passive" means no provider able to take a fix is on.
            var bestProvider = locationManager.GetBestProvider(criteria, true);
            if (bestProvider == null || bestProvider == "passive")
            {
                if (!locationManager.IsProviderEnabled(Android.Locations.LocationManager.NetworkProvider))
                {
                    Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                    Xamarin.Forms.Forms.Context.StartActivity(intent);
                }
            }
            // The result is 1 on every path and does not wait for or reflect what the user does in
            // settings.
            return 1;
        }

    }
}
