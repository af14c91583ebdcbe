// Stand-in for Mono.Android and Xamarin.Android.Support: the Android types the app calls,
// doing their work on the stand-in phone (Handset) and its console screen (Screen).
using System;
using System.IO;
using System.Linq;
using Phone;
using SkiaSharp;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string Camera = "android.permission.CAMERA";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Java.Lang
{
    public class Object
    {
    }

    public class SecurityException : System.Exception
    {
        public SecurityException(string message) : base(message)
        {
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes { M = 23 }

    public static class Build
    {
        public static string Model => "Stand-in";
        public static string Manufacturer => "Stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Handset.SdkInt;
        }
    }

    public static class Process
    {
        public static int MyPid()
        {
            return Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            Screen.CloseApp();
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content
{
    public class Intent
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class Context
    {
        public const string LocationService = "location";
        public const string TelephonyService = "phone";

        public object GetSystemService(string name)
        {
            if (name == LocationService)
            {
                return new Android.Locations.LocationManager();
            }
            // Only the location and telephony services are served, and any other name gives null,
            // while Android also returns its other system services.
            return name == TelephonyService ? new Android.Telephony.TelephonyManager() : null;
        }

        /// <summary>Opens that screen over the app, which pauses until the user goes back.</summary>
        public void StartActivity(Intent intent)
        {
            Screen.OpenOther(intent.Action);
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// Gives the current activity, where Android gives the application's own context.
        /// </summary>
        public static Context Context => Handset.Activity;
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            Handset.Activity = this;
            OnCreate(savedInstanceState);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public Permission CheckSelfPermission(string permission)
        {
            // Ignores the SDK level: below 23, Android grants every declared permission at
            // install, but here a permission is granted only after the user allows it.
            return Handset.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>True for a permission the user has denied before.</summary>
        public bool ShouldShowRequestPermissionRationale(string permission)
        {
            // Android returns false once the user has chosen not to be asked again; here any
            // earlier denial gives true.
            return Handset.Denied.Contains(permission);
        }

        /// <summary>
        /// Asks the user for the declared permissions not yet granted; one the manifest does not
        /// declare is denied without asking. The dialog pauses the app; the answer reaches
        /// OnRequestPermissionsResult before it resumes.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Handset.RunOnMainThread(async () =>
            {
                Screen.Pause();
                // Every declared permission not yet granted is asked for, normal ones such as
                // FLASHLIGHT too, under a single answer. Android grants normal permissions at
                // install and asks for dangerous ones by permission group.
                var asked = permissions.Where(p => !Handset.Granted.Contains(p) && Handset.Declared.Contains(p)).ToArray();
                if (asked.Length > 0)
                {
                    string answer = await Screen.Ask("PERMISSION", "Allow ReliefCenetersApp to " + string.Join(", ", asked.Select(p => p.Split('.').Last())) + "?", "Allow", "Deny");
                    foreach (var p in asked)
                    {
                        Handset.Answer(p, answer == "Allow");
                    }
                }
                OnRequestPermissionsResult(requestCode, permissions, permissions.Select(CheckSelfPermission).ToArray());
                Screen.Resume();
            });
        }
    }

    public class Dialog
    {
        internal string title, message, positive, negative;
        internal EventHandler<DialogClickEventArgs> onPositive, onNegative;

        public async void Show()
        {
            string answer = await Screen.Ask("DIALOG", title + ": " + message, positive, negative);
            (answer == positive ? onPositive : onNegative)?.Invoke(this, new DialogClickEventArgs());
        }
    }

    public class AlertDialog : Dialog
    {
        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.positive = text;
                dialog.onPositive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.negative = text;
                dialog.onNegative = handler;
                return this;
            }

            public Dialog Create()
            {
                return dialog;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short }

    public class Toast
    {
        string text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast { text = text };
        }

        public void Show()
        {
            Screen.Print("TOAST " + text);
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}

namespace Android.Telephony
{
    /// <summary>The device's id and line number, readable only with READ_PHONE_STATE.</summary>
    public class TelephonyManager
    {
        public string DeviceId => Check(Handset.DeviceId);
        public string Line1Number => Check(Handset.Line1Number);

        static string Check(string value)
        {
            if (!Handset.Granted.Contains(Android.Manifest.Permission.ReadPhoneState))
            {
                throw new Java.Lang.SecurityException("getDeviceId: Neither user nor current process has android.permission.READ_PHONE_STATE.");
            }
            return value;
        }
    }
}

namespace Android.Locations
{
    public enum Accuracy { Coarse = 2 }

    public enum Power { High = 3 }

    public class Criteria
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    /// <summary>Its gps and network providers are on while the device's location is on.</summary>
    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            // The criteria are ignored and gps is the only provider returned, while Android picks
            // the best provider that matches them.
            return Handset.LocationOn || !enabledOnly ? GpsProvider : null;
        }

        public bool IsProviderEnabled(string provider)
        {
            return Handset.LocationOn && (provider == GpsProvider || provider == NetworkProvider);
        }
    }
}

namespace Android.Graphics
{
    /// <summary>An image held in memory, decoded, scaled and encoded by SkiaSharp.</summary>
    public class Bitmap
    {
        readonly SKBitmap bitmap;

        internal Bitmap(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);
            return new Bitmap(src.bitmap.Resize(new SKImageInfo(dstWidth, dstHeight), sampling));
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (SKData data = bitmap.Encode(format.format, quality))
            {
                data.SaveTo(stream);
            }
            return true;
        }

        /// <summary>Frees the pixels; a second call does nothing.</summary>
        public void Recycle()
        {
            bitmap.Dispose();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg);
            internal readonly SKEncodedImageFormat format;

            CompressFormat(SKEncodedImageFormat format)
            {
                this.format = format;
            }
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are not an image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            SKBitmap bitmap = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return bitmap == null ? null : new Bitmap(bitmap);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return Handset.Activity.CheckSelfPermission(permission);
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
        {
            // Always shows the dialog, whereas ActivityCompat below SDK 23 answers at once from
            // the install-time grants without asking.
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}
