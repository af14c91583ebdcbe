/*
 * Starts the app by initializing Xamarin.Forms and its plugins, then loads the shared App only
 * once location access is settled. Below Android 6.0, or when fine location is already granted,
 * the App loads at once. Otherwise the activity asks for location and phone-state permissions, and
 * the App loads from the dialog's Cancel button or from the permission result callback.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android;
using Android.Widget;

namespace ReliefCenetersApp.Droid
{
    [Activity(Label = "ReliefCenetersApp", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// The callback checks for exactly three results, so adding or removing an entry here stops
        /// the App from loading after a request.
        /// </summary>
        readonly string[] PermissionsGroupLocation =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation,
            Manifest.Permission.ReadPhoneState
        };
        /// <summary>
        /// OnRequestPermissionsResult acts only on this code, so an answer with code 1 from
        /// Permissions.SetLocationPermissionAsync is ignored there.
        /// </summary>
        const int RequestLocationId = 0;
        protected override async void OnCreate(Bundle bundle)
        {

            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabs;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);
            Acr.UserDialogs.UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            // Forms.Init runs before the maps setup and before every LoadApplication call, which
            // rely on Forms being initialized.
            Xamarin.Forms.Forms.Init(this, bundle);

            Xamarin.FormsMaps.Init(this, bundle);

            // Runtime permissions start at Android 6.0 (API 23); earlier versions grant them at
            // install, so the App loads without asking.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {
                LoadApplication(new App());
            }
            else if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                LoadApplication(new App());
            }
            else
            {
                // The App is not loaded here; it loads later from the Cancel button or from
                // OnRequestPermissionsResult.
                await TryToGetPermissions();
            }
        }

        /// <summary>
        /// check is there permission status or not.
        /// </summary>
        /// <returns></returns>
        async System.Threading.Tasks.Task TryToGetPermissions()
        {
            // Repeats the version check so the API 23 calls in GetPermissionsAsync run only where
            // they exist.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                await GetPermissionsAsync();
                return;
            }
        }
        /// <summary>
        /// if there is no permission then will get permissions.
        /// </summary>
        /// <returns></returns>
        async System.Threading.Tasks.Task GetPermissionsAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                // Returns without loading the App; OnCreate reaches this method only when the
                // permission is missing.
                return;
            }
            // True after an earlier denial. The dialog explains before asking again; Cancel shows
            // a toast and loads the App without the permissions.
            if (this.ShouldShowRequestPermissionRationale(Manifest.Permission.AccessFineLocation))
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(this);
                alert.SetTitle("Permissions Needed");
                alert.SetMessage("The application need special permissions to continue");
                alert.SetPositiveButton("Request Permissions", (senderAlert, args) =>
                {
                    RequestPermissions(PermissionsGroupLocation, RequestLocationId);
                });

                alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                {
                    Toast.MakeText(this, "Cancelled!", ToastLength.Short).Show();
                    LoadApplication(new App());
                });

                Dialog dialog = alert.Create();
                dialog.Show();
                return;
            }
            else
                RequestPermissions(PermissionsGroupLocation, RequestLocationId);
        }
        /// <summary>
        /// Loads the App when the answer to this activity's own request arrives, with three
        /// results matching the three entries in PermissionsGroupLocation. The count decides, not
        /// the grant values.
        /// </summary>
        public override async void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RequestLocationId && grantResults.Length == 3)
            {
                LoadApplication(new App());
            }
        }
    }

}
