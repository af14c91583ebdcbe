/*
 * Lets shared code check and request camera and location permissions on Android. The checks read
 * the granted state directly and report true below Android 6.0. The requests pass a permission
 * group to the current MainActivity on a background task and return before the user answers, and
 * the answer arrives in MainActivity.OnRequestPermissionsResult.
 */
using ReliefCenetersApp.Interface;
using Android.Support.V4.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using System.Threading.Tasks;
using Xamarin.Forms;
using Android.App;

[assembly: Dependency(typeof(ReliefCenetersApp.Droid.Permissions))]
namespace ReliefCenetersApp.Droid
{
    public class Permissions : IPermissions
    {
        public Permissions()
        {
        }

          readonly string[] PermissionsGroupCamera =
            {
                Android.Manifest.Permission.Camera,
                Android.Manifest.Permission.Flashlight,
            Android.Manifest.Permission.WriteExternalStorage,
            Android.Manifest.Permission.ReadExternalStorage
        };
        readonly string[] PermissionsGroupLocationMobile =
            {
            Android.Manifest.Permission.AccessCoarseLocation,
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.ReadPhoneState
        };

        public bool GetCameraPermission()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }
            // Only Camera is checked, so the other entries in the camera group don't affect the
            // result.
            var status = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.Camera);
            if (status != Permission.Granted)
            {
                return false;
            }
            return (status == Permission.Granted);
        }

        public Task SetCameraPermissionAsync()
        {
            // The cast yields null when Forms.Context isn't a MainActivity.
            MainActivity activity = Forms.Context as MainActivity;
            return Task.Run(() =>
            {
                // Code 0 equals MainActivity.RequestLocationId, but these four entries yield four
                // results, so MainActivity's three-result check does not load the App again.
                ActivityCompat.RequestPermissions(activity, PermissionsGroupCamera, 0);
            });
        }

        public bool GetLocationPermission()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                return true;
            }
            // Fine location alone decides; the coarse location and phone-state permissions aren't
            // checked.
            var status = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessFineLocation);
            if (status != Permission.Granted)
            {
                return false;
            }
            return (status == Permission.Granted);
        }

        /// <summary>
        /// The bool is the task's IsCompleted value when the method returns, not the user's answer.
        /// Request code 1 keeps MainActivity from loading the App again once the user answers.
        /// </summary>
        public async Task<bool> SetLocationPermissionAsync()
        {
            MainActivity activity = Forms.Context as MainActivity;
            return Task.Run(() =>
                {
                    ActivityCompat.RequestPermissions(activity, PermissionsGroupLocationMobile, 1);
                }).IsCompleted;
        }

    }
}
