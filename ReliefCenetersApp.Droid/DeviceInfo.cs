/*
 * Reports the device ID and the phone line number to shared code, joined as "ID/number", or "0/0"
 * when reading them throws.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Widget;
using ReliefCenetersApp.Interface;

[assembly: Xamarin.Forms.Dependency(typeof(ReliefCenetersApp.Droid.DeviceInfo))]
namespace ReliefCenetersApp.Droid
{

    public class DeviceInfo : IDeviceInfo
    {
        public String deviceDetails()
        {
            try
            {
                
                TelephonyManager telephonyManager = Application.Context.GetSystemService(Context.TelephonyService) as TelephonyManager;
              
                return telephonyManager.DeviceId + "/" + telephonyManager.Line1Number;
            }
            catch (Exception)
            {
                // Any exception, such as one from a missing phone-state permission, yields this
                // fixed value instead of reaching the caller.
                return "0/0";
            }
        }
    }
}
