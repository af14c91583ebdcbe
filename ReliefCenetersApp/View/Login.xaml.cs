/*
 * Registers the device user by name and mobile number, records the device's position, and then
 * replaces the app's main page with a map. On each Appearing the page tries to get a position into
 * the currentLat and currentLong strings. A login tap posts the name, mobile, device identifier
 * and those coordinates to the SaveUserDetails service, and stores the returned id in the local
 * database and in the static userObj. Once an id is held, a later Appearing posts fresh
 * coordinates to ChangeUserDetails instead. Both requests report small integer codes that the
 * handlers branch on, and the page's IsBusy flag stops the two requests from running at the same
 * time.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using ReliefCenetersApp.Interface;
using ReliefCenetersApp.Model;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        private Geocoder geoCoder;
        /// <summary>
        /// Tap guard: 0 lets a login tap through, and any other value makes the tap handler do
        /// nothing.
        /// </summary>
        private int Isclicked;
        /// <summary>
        /// The literal string "Null" means no position has been obtained; it is compared against in
        /// every branch, and it is sent to the service as-is when no fix exists.
        /// </summary>
        private string currentLat = "Null";
        private string currentLong = "Null";
        /// <summary>
        /// Supplies ServiceURL, to which endpoint names such as SaveUserDetails and
        /// ChangeUserDetails are appended.
        /// </summary>
        private ServiceRefrenceString srf = new ServiceRefrenceString();
        private string IMEI = "";
        private string deviceinfo = "";
        /// <summary>
        /// Static, so the registered user outlives this page instance; it is set only by a
        /// successful SaveUserAsync and read by UpdateUserAsync.
        /// </summary>
        public static UserInfoModel userObj;
        /// <summary>
        /// Zero until SaveUserAsync gets an id back; a nonzero value switches Login_Appearing from
        /// fetching the location only to sending a location update.
        /// </summary>
        private int tempuserId;
        private int updateuser;
        private UserInfoModel userInfoModel = new UserInfoModel();
        private string phn = "";

        public Login()
        {
            this.InitializeComponent();
            this.geoCoder = new Geocoder();
            // deviceDetails returns a '/'-separated string whose first segment is taken as the
            // IMEI and whose last as the phone number; with no '/' both fields get the whole
            // string.
            this.deviceinfo = DependencyService.Get<IDeviceInfo>().deviceDetails();
            this.IMEI = this.deviceinfo.Split('/').First();
            this.phn = this.deviceinfo.Split('/').Last();
            // A last segment of "0" leaves the field blank instead of showing 0.
            if (this.phn == "0")
            {
                this.txtphn.Text = "";
            }
            else
            {
                this.txtphn.Text = this.phn;
            }
            // The handler runs on every appearance, not only the first, so location work repeats
            // each time the page is shown.
            base.Appearing += this.Login_Appearing;
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += this.TapImagelogin_Tapped;
            this.btnlogin.GestureRecognizers.Add(tapGestureRecognizer);
            this.lbltext.Text = "By logging in, you agree to the Terms & Conditions and Privacy Policy of Relief Center. You also agree and allow Relief Center to capture, share and use your location.";
            this.txtphn.TextChanged += this.Txtphn_TextChanged;
        }

        private void Txtphn_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = this.txtphn.Text;
            // Setting Text re-raises TextChanged, so a 17-character paste is cut to 16, then to
            // 15, one character per event, until the length is 15 or less.
            if (text.Length > 15)
            {
                text = text.Remove(text.Length - 1);
                this.txtphn.Text = text;
            }
        }

        private async void Login_Appearing(object sender, EventArgs e)
        {
            // Resetting here re-enables login after any path that left the guard at 1, such as the
            // location-settings prompt.
            this.Isclicked = 0;
            LoadingPopupPage loadPage = new LoadingPopupPage(true);
            await this.Navigation.PushPopupAsync(loadPage, true);
            // The return value is ignored; the branches below read currentLat directly, which
            // stays "Null" when no fix came.
            await this.GetLocation();
            // Only after a successful registration, because tempuserId and userObj are set
            // together and UpdateUserAsync needs userObj.
            if (this.tempuserId != 0)
            {
                if (this.currentLat != "Null")
                {
                    // Any code other than 1 (0 for unreachable, busy or a non-success status, 2
                    // for an exception) falls back to a map with no coordinates.
                    if (await this.UpdateUserAsync() == 1)
                    {
                        await this.DisplayAlert("Login", "Your location has been successfully updated.  Please take care and be safe.", "OK");
                        NavigationPage mainPage = new NavigationPage(new MapView(this.currentLat, this.currentLong));
                        Xamarin.Forms.Application.Current.MainPage = mainPage;
                    }
                    else
                    {
                        await this.DisplayAlert("Login", "Sorry we couldn’t get your location. You will be contacted soon. However you can continue to use the app. Please take care and be safe.", "OK");
                        NavigationPage navigationPage = new NavigationPage(new MapView());
                        Xamarin.Forms.Application.Current.MainPage = navigationPage;
                    }
                }
                else
                {
                    await this.DisplayAlert("Login", "Sorry we couldn’t get your location. You will be contacted soon. However you can continue to use the app. Please take care and be safe.", "OK");
                    NavigationPage navigationPage = new NavigationPage(new MapView());
                    Xamarin.Forms.Application.Current.MainPage = navigationPage;
                }
            }
            // Runs on every path, including after MainPage has already been replaced.
            await this.Navigation.RemovePopupPageAsync(loadPage, true);
        }

        private async void TapImagelogin_Tapped(object sender, EventArgs e)
        {
            // Increments before the first await, so a second tap during the network call is
            // ignored; failure branches set it back to 0, while branches that leave the page do
            // not.
            if (this.Isclicked == 0)
            {
                this.Isclicked++;
                if (this.txtname.Text != "")
                {
                    if (this.txtphn.Text == "")
                    {
                        await this.DisplayAlert("Login failed", "Please enter mobile no.", "OK");
                        this.Isclicked = 0;
                    }
                    else
                    {
                        int r = 0;
                        LoadingPopupPage loadPage = new LoadingPopupPage();
                        await this.Navigation.PushPopupAsync(loadPage, true);
                        // When an id is already held, no request is made and r stays 0, which
                        // takes the first failure branch below.
                        if (this.tempuserId == 0)
                        {
                            r = await this.SaveUserAsync(this.txtname.Text, this.phn);
                        }
                        await this.Navigation.RemovePopupPageAsync(loadPage, true);
                        // Codes from SaveUserAsync: 0 for unreachable, busy or a non-success
                        // status, 1 for saved, 2 for an exception or a timeout.
                        if (r == 0)
                        {
                            await this.DisplayAlert("Login failed", "Please enter correct login details and try again!", "OK");
                            this.Isclicked = 0;
                        }
                        else if (r == 2)
                        {
                            await this.DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                            this.Isclicked = 0;
                        }
                        else if (r == -1)
                        {
                            this.Isclicked = 0;
                            await this.DisplayAlert("Login failed", "This user is not active.", "OK");
                        }
                        else if (r == -2)
                        {
                            this.Isclicked = 0;
                        }
                        else if (this.currentLat != "Null")
                        {
                            // currentLat is read at tap time, so a fix delivered by
                            // Locator_PositionChanged after the page appeared still counts.
                            await this.DisplayAlert("Login", "You have been successfully registered. Please take care and be safe.", "OK");
                            NavigationPage mainpage = new NavigationPage(new MapView(this.currentLat, this.currentLong));
                            Xamarin.Forms.Application.Current.MainPage = mainpage;
                        }
                        else if (!CrossGeolocator.Current.IsGeolocationEnabled)
                        {
                            if (await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Title = "Login", Message = "You have been successfully registered. However your location is not updated. Please ensure your location service is turned on.", OkText = "OK", CancelText = "Cancel" }, null))
                            {
                                // After OK the page stays in place with the guard still at 1, so
                                // login is blocked until the next Appearing resets it.
                                await DependencyService.Get<IAndroidMethods>().EnableGPSIfNot();
                            }
                            else
                            {
                                this.Isclicked = 0;
                                await this.DisplayAlert("Login", "Sorry we couldn’t get your location. You will be contacted soon. However you can continue to use the app. Please take care and be safe.", "OK");
                                NavigationPage mainpage = new NavigationPage(new MapView());
                                Xamarin.Forms.Application.Current.MainPage = mainpage;
                            }
                        }
                        else
                        {
                            // Location is on but no fix has come yet.
                            await this.DisplayAlert("Login", "Sorry we couldn’t get your location. You will be contacted soon. However you can continue to use the app. Please take care and be safe.", "OK");
                            NavigationPage mainpage = new NavigationPage(new MapView());
                            Xamarin.Forms.Application.Current.MainPage = mainpage;
                        }
                    }
                }
                else
                {
                    await this.DisplayAlert("Login failed", "Please enter correct login details and try again!", "OK");
                    this.Isclicked = 0;
                }
            }
        }

        private async Task<int> SaveUserAsync(string username, string phone)
        {
            // Device details are read again, so the IMEI and phone are current at save time rather
            // than from construction.
            this.deviceinfo = DependencyService.Get<IDeviceInfo>().deviceDetails();
            this.IMEI = this.deviceinfo.Split('/').First();
            this.phn = this.deviceinfo.Split('/').Last();
            string name = this.txtname.Text;
            // Slashes in the name become spaces and slashes in the mobile are dropped; both are
            // written back to the entries so the later UserInfoModel, which reads the fields,
            // matches what was sent.
            name = name.Replace("/", " ");
            this.txtname.Text = name;
            string mobile = this.txtphn.Text;
            mobile = mobile.Replace("/", "");
            this.txtphn.Text = mobile;
            SaveUserModel saveUserModel = new SaveUserModel
            {
                name = name,
                mobile = mobile,
                IMEIno = this.IMEI,
                lat = this.currentLat,
                lon = this.currentLong,
                timestamp = DateTime.Now.ToString("dd-MM-yyyy HH:mm")
            };
            // Checks port 80 on a public host with a 10-second timeout; if it is unreachable, 0 is
            // returned without a request.
            if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", 80, 10000))
            {
                // A concurrent save or update returns 0 here, and the tap handler reports that as
                // failed login details.
                if (base.IsBusy)
                {
                    return 0;
                }
                base.IsBusy = true;
                using HttpClient httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(10.0)
                };
                string requestUri = this.srf.ServiceURL + "SaveUserDetails";
                try
                {
                    StringContent content = new StringContent(JsonConvert.SerializeObject(saveUserModel), Encoding.UTF8, "application/json");
                    using HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(requestUri, content);
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        int num;
                        using (HttpContent httpContent = httpResponseMessage.Content)
                        {
                            // The response body must be a plain integer; text that does not parse
                            // throws, and the catch turns that into code 2.
                            num = Convert.ToInt32(await httpContent.ReadAsStringAsync());
                        }
                        // Setting tempuserId is what makes the next Appearing send a location
                        // update instead of fetching the location only.
                        this.tempuserId = num;
                        base.IsBusy = false;
                        this.userInfoModel = new UserInfoModel();
                        this.userInfoModel.m_userId = num;
                        this.userInfoModel.m_Name = this.txtname.Text;
                        this.userInfoModel.RCAlert = 0;
                        this.userInfoModel.loginStatus = 1;
                        this.userInfoModel.deviceIMEI = this.IMEI;
                        this.userInfoModel.m_userMobileNumber = this.txtphn.Text;
                        this.userInfoModel.lat = this.currentLat;
                        this.userInfoModel.lon = this.currentLong;
                        // Stored user info is cleared through DBManager before the new model is
                        // saved, in that order.
                        DBManager.getSharedInstance().DeleteBeforeUpdateUserInfoModel();
                        DBManager.getSharedInstance().SaveUserInfoModel(this.userInfoModel);
                        // Published statically so that UpdateUserAsync can read the user id.
                        Login.userObj = this.userInfoModel;
                        return 1;
                    }
                }
                catch (Exception)
                {
                    // HttpClient's 10-second timeout surfaces as an exception, so a slow server
                    // also yields 2.
                    return 2;
                }
                finally
                {
                    // Runs on every exit from the try, including the returns, so IsBusy is cleared
                    // whenever it was set above.
                    base.IsBusy = false;
                }
                // Reached only on a non-success HTTP status.
                return 0;
            }
            return 0;
        }

        private async Task<int> UpdateUserAsync()
        {
            // Same reachability check and IsBusy rule as SaveUserAsync, with the same 0 result
            // when either fails.
            if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", 80, 10000))
            {
                if (base.IsBusy)
                {
                    return 0;
                }
                base.IsBusy = true;
                // Login.userObj must already be set; its id is converted to a string for the
                // request.
                UpdateUser updateUser = new UpdateUser
                {
                    lat = this.currentLat,
                    lon = this.currentLong,
                    userId = Login.userObj.m_userId.ToString()
                };
                using HttpClient httpClient = new HttpClient
                {
                    Timeout = TimeSpan.FromSeconds(10.0)
                };
                string requestUri = this.srf.ServiceURL + "ChangeUserDetails";
                try
                {
                    StringContent content = new StringContent(JsonConvert.SerializeObject(updateUser), Encoding.UTF8, "application/json");
                    using HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(requestUri, content);
                    if (httpResponseMessage.IsSuccessStatusCode)
                    {
                        using (HttpContent httpContent = httpResponseMessage.Content)
                        {
                            // The read is not awaited and its result is discarded, so only the
                            // status code decides the result of 1.
                            httpContent.ReadAsStringAsync();
                            base.IsBusy = false;
                            return 1;
                        }
                    }
                }
                catch (Exception)
                {
                    return 2;
                }
                finally
                {
                    // Clears IsBusy after the early return of 1 as well as after failures.
                    base.IsBusy = false;
                }
                return 0;
            }
            return 0;
        }

        public async Task<int> GetLocation()
        {
            try
            {
                IGeolocator locatorobj = CrossGeolocator.Current;
                if (locatorobj.IsGeolocationEnabled)
                {
                    // The handler keeps currentLat and currentLong updated whenever the plugin
                    // raises PositionChanged. It is removed first, so repeated Appearing events
                    // keep one.
                    locatorobj.PositionChanged -= this.Locator_PositionChanged;
                    locatorobj.PositionChanged += this.Locator_PositionChanged;
                    // Set before the position request so that this request uses it.
                    locatorobj.DesiredAccuracy = 50.0;
                    // Waits at most 5 seconds; a timeout or a permission error lands in the catch
                    // and returns 0 with the old coordinates kept.
                    Plugin.Geolocator.Abstractions.Position position = await locatorobj.GetPositionAsync(TimeSpan.FromSeconds(5.0), null, false);
                    // A null position shows an alert and keeps the previous coordinates, which are
                    // "Null" on a first attempt.
                    if (position == null)
                    {
                        await this.DisplayAlert("Location", "Check Location Service is on.", "OK");
                        return 0;
                    }
                    // Coordinates are stored as invariant strings, which are sent as-is to the
                    // service and MapView.
                    this.currentLat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                    this.currentLong = position.Longitude.ToString(CultureInfo.InvariantCulture);
                    return 1;
                }
                return 0;
            }
            catch (Exception)
            {
                // Any failure reports 0 without an alert, leaving currentLat and currentLong
                // unchanged.
                return 0;
            }
        }

        private void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            Plugin.Geolocator.Abstractions.Position position = e.Position;
            // A null position is ignored, so a bad event never overwrites a known position with
            // "Null"; with the invariant culture, a latitude of 12.5 is stored as "12.5" even
            // under a comma-decimal culture.
            if (position != null)
            {
                this.currentLat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                this.currentLong = position.Longitude.ToString(CultureInfo.InvariantCulture);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            DependencyService.Get<IAndroidMethods>().CloseApp();
            // Returning true marks the back press as handled, so the default back navigation does
            // not run after CloseApp.
            return true;
        }
    }
}
