/*
 * Shows a map page that loads a banner and a list of relief centers from a web service, pins each
 * center, and lets the user post a Help or Safe record with their position. The position is held
 * as two strings, currentLat and currentLong, where the literal text "Null" means no fix.
 * Disappearing resets both to "Null", so the next Appearing normally looks up the location again
 * before asking the service for centers. On Appearing, GetReliefCentersFooter, GetLocation and
 * GetReliefCenters run in that order, and the resulting lst drives the pins. The Help and Safe
 * taps post through SaveHelp and SaveSafe, keep the returned id in helpId or safeId, and replace
 * the main page with a follow-up view that receives that id and the position.
 */
using Acr.UserDialogs;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Extensions;
using ReliefCenetersApp.Interface;
using ReliefCenetersApp.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Position = Xamarin.Forms.Maps.Position;

namespace ReliefCenetersApp.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapView : ContentPage
	{
        private double lat;
        private double lon;
        private Geocoder geoCoder;
        /// <summary>
        /// Holds the pin most recently created in the Appearing handlers; each loop pass replaces
        /// it after the previous pin has been added to MyMap.Pins.
        /// </summary>
        private CustomPin mapPin;
        private int safeId;
        private int helpId;
        private int Ispopup;
        /// <summary>
        /// Set to 1 by the first tap on the helpline or relief center button and never reset in
        /// this page; both tap handlers share it.
        /// </summary>
        private int Isclicked;
        /// <summary>
        /// Relief centers from the last call of GetReliefCenters whose body deserialized to a
        /// non-null list; a failed or null fetch leaves the previous list in place.
        /// </summary>
        private List<MapModel> lst = new List<MapModel>();
        /// <summary>
        /// Position as invariant-culture text, or the literal "Null" when there is no fix. It is
        /// sent to the service as is and parsed back with CultureInfo.InvariantCulture, so a value
        /// like "12.97" reads the same under any device culture.
        /// </summary>
        private string currentLat = "Null";
        private string currentLong = "Null";
        /// <summary>
        /// Supplies the base ServiceURL that every request in this page appends an endpoint name
        /// to.
        /// </summary>
        private ServiceRefrenceString srf = new ServiceRefrenceString();
        /// <summary>
        /// Copy of the logged-in user that the Appearing handlers fill and save when RCAlert is 0.
        /// </summary>
        private UserInfoModel userInfoModel = new UserInfoModel();
        /// <summary>
        /// Last banner response body read by GetReliefCentersFooter.
        /// </summary>
        private string imgpath = "";

        public MapView(string lat,string lon)
        {
            InitializeComponent();
            geoCoder = new Geocoder();
            currentLat = lat;
            currentLong = lon;

            // Each of the four image buttons gets its own tap recognizer; the same wiring is
            // repeated in both constructors.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapImagehelp_Tapped;
            btnhelp.GestureRecognizers.Add(tapGestureRecognizer);

            var tapGestureRecognizer1 = new TapGestureRecognizer();
            tapGestureRecognizer1.Tapped += TapImagesafe_Tapped;
            btnsafe.GestureRecognizers.Add(tapGestureRecognizer1);

            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += TapImagerc_Tapped;
            btnrc.GestureRecognizers.Add(tapGestureRecognizer2);

            var tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += TapImagehl_Tapped;
            btnhelpline.GestureRecognizers.Add(tapGestureRecognizer3);

            this.Appearing += MapView_Appearing;
            // Resetting the position on Disappearing makes the next Appearing look up the location
            // again.
            this.Disappearing += MapView_Disappearing;
        }

        public MapView()
        {
            InitializeComponent();
            geoCoder = new Geocoder();

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapImagehelp_Tapped;
            btnhelp.GestureRecognizers.Add(tapGestureRecognizer);

            var tapGestureRecognizer1 = new TapGestureRecognizer();
            tapGestureRecognizer1.Tapped += TapImagesafe_Tapped;
            btnsafe.GestureRecognizers.Add(tapGestureRecognizer1);

            var tapGestureRecognizer2 = new TapGestureRecognizer();
            tapGestureRecognizer2.Tapped += TapImagerc_Tapped;
            btnrc.GestureRecognizers.Add(tapGestureRecognizer2);

            var tapGestureRecognizer3 = new TapGestureRecognizer();
            tapGestureRecognizer3.Tapped += TapImagehl_Tapped;
            btnhelpline.GestureRecognizers.Add(tapGestureRecognizer3);

            // The parameterless constructor wires MapView_AppearingCheckLocation, which asks the user
            // to turn location on first.
            this.Appearing += MapView_AppearingCheckLocation;
            this.Disappearing += MapView_Disappearing;
        }

        /// <summary>
        /// When geolocation is off, the user is asked to turn it on. Accepting calls EnableGPSIfNot
        /// and returns without loading centers or showing the RCAlert notice, while cancelling
        /// loads only the banner and then goes on to the RCAlert check. When geolocation is on, the
        /// same banner, location, center and pin steps as MapView_Appearing run.
        /// </summary>
        private async void MapView_AppearingCheckLocation(object sender, EventArgs e)
        {
            if(CrossGeolocator.Current.IsGeolocationEnabled == false)
            {
                var confirm = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Location",
                    Message = "Please ensure your location is on.",
                    OkText = "OK",
                    CancelText = "Cancel",
                });
                if (confirm)
                {
                    await DependencyService.Get<IAndroidMethods>(DependencyFetchTarget.NewInstance).EnableGPSIfNot();
                    return;
                }
                else
                {
                    await GetReliefCentersFooter();
                }
            }
            else
            {
                await GetReliefCentersFooter();
                if (currentLat == "Null")
                {
                    // The loading popup covers only the location lookup; it is removed after
                    // GetLocation returns, whether or not a fix was found.
                    LoadingPopupPage loadingPage = new LoadingPopupPage(true);
                    await Navigation.PushPopupAsync(loadingPage, true);

                    await GetLocation();

                    await Navigation.RemovePopupPageAsync(loadingPage, true);
                }

                await GetReliefCenters();
                try
                {
                    if (lst != null)
                    {

                        if (lst.Count > 0)
                        {
                            // Old pins are cleared only when the new list has entries, so an empty
                            // list leaves earlier pins on the map.
                            MyMap.Pins.Clear();
                            foreach (MapModel center in lst) {
                                // Strips the literal text "Null" from the phone value. A null phn
                                // throws here, and the catch below then centres the map on the
                                // user instead, keeping any pins already added.
                                center.phn = center.phn.Replace("Null", "");

                                var position = new Position(center.lat, center.lon); // Latitude, Longitude

                                // MoveToRegion runs for every center, so the map ends up on a
                                // 5-mile radius around the last center in the list.
                                MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));

                                mapPin = new CustomPin
                                {
                                    Type = PinType.Place,
                                    Position = position,
                                    Label = center.name,
                                    Address = center.phn,
                                    phone = center.addr
                                };
                                MyMap.Pins.Add(mapPin);
                                mapPin.Clicked += MapPin_Clicked;
                            }

                            MyMap.MapType = MapType.Street;
                        }
                        else     if (currentLat != "Null")
                        {
                            // With no centers, the map centres on the user's own position if one
                            // is known; with no position the map view is left as it is.
                            var position = new Position(Convert.ToDouble(currentLat, CultureInfo.InvariantCulture), Convert.ToDouble(currentLong, CultureInfo.InvariantCulture));
                            MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));
                            MyMap.MapType = MapType.Street;
                        }
                    }
                    else
                    {
                        if (currentLat != "Null")
                        {
                            var position = new Position(Convert.ToDouble(currentLat, CultureInfo.InvariantCulture), Convert.ToDouble(currentLong, CultureInfo.InvariantCulture));
                            MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));
                            MyMap.MapType = MapType.Street;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception while building the pins ends here, which centres the map on
                    // the user's position when one is known.
                    if (currentLat != "Null")
                    {
                        var position = new Position(Convert.ToDouble(currentLat, CultureInfo.InvariantCulture), Convert.ToDouble(currentLong, CultureInfo.InvariantCulture));
                        MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));
                        MyMap.MapType = MapType.Street;

                    }
                }
            }
            // RCAlert 0 means the relief center notice has not been shown yet; the flag is set to
            // 1 and saved before the alert, so the notice appears once per saved user record.
            // Fields not assigned here, such as RCID, take whatever userInfoModel already holds,
            // and that object then becomes Login.userObj, which SaveHelp and SaveSafe read.
            if (Login.userObj.RCAlert == 0)
            {
                userInfoModel.m_userId = Login.userObj.m_userId;
                userInfoModel.m_Name = Login.userObj.m_Name;
                userInfoModel.deviceIMEI = Login.userObj.deviceIMEI;
                userInfoModel.m_userMobileNumber = Login.userObj.m_userMobileNumber;
                userInfoModel.RCAlert = 1;
                userInfoModel.loginStatus = 1;
                userInfoModel.lat = currentLat;
                userInfoModel.lon = currentLong;
                DBManager.getSharedInstance().SaveUserInfoModel(userInfoModel);
                Login.userObj = userInfoModel;

                await UserDialogs.Instance.AlertAsync(new AlertConfig()
                {
                    Title = "Relief Center",
                    Message = "Please click relief center button to register.",
                    OkText = "OK"
                });
            }
        }

        private void MapView_Disappearing(object sender, EventArgs e)
        {
            // Both values go back to the "Null" marker, which SaveHelp, SaveSafe and the Appearing
            // handlers treat as no position.
            currentLat = currentLong = "Null";
        }

        /// <summary>
        /// Opens the helpline by replacing the application's main page rather than pushing onto
        /// this page's stack. The Isclicked guard lets this happen only once per page instance, and
        /// TapImagerc_Tapped increments the same counter.
        /// </summary>
        private void TapImagehl_Tapped(object sender, EventArgs e)
        {
            if(Isclicked == 0)
            {
                ++Isclicked;
                HelplineView p = new HelplineView();

                NavigationPage navigationPage = new NavigationPage(p);

                Application.Current.MainPage = navigationPage;
            }

            }

        /// <summary>
        /// On the first tap, while Isclicked is still 0, a modal helpline page is also pushed;
        /// every tap then replaces the main page with AddReliefCenterView regardless of the
        /// counter.
        /// </summary>
        private void TapImagerc_Tapped(object sender, EventArgs e)
        {
            if(Isclicked == 0)
            {
                ++Isclicked;
                    Navigation.PushModalAsync(new NavigationPage(new HelplineView()));
                }
            
            AddReliefCenterView p = new AddReliefCenterView();
            NavigationPage navigationPage = new NavigationPage(p);
            Application.Current.MainPage = navigationPage;


        }

        /// <summary>
        /// The button stays disabled until SaveSafe finishes and the popup is removed. A positive
        /// id picks one of two messages depending on whether a position was known, then replaces
        /// the main page with SafeSaveView carrying safeId, which SaveSafe has just set. A result
        /// of 0 means the post failed, and the page stays as it is.
        /// </summary>
        private async void TapImagesafe_Tapped(object sender, EventArgs e)
        {
            btnsafe.IsEnabled = false;
            IsBusy = true;
            LoadingPopupPage loadingPage = new LoadingPopupPage();
            await Navigation.PushPopupAsync(loadingPage, true);
            int safeRequestId = await SaveSafe();

            if (safeRequestId > 0)
            {

                if (currentLat != "Null")
                {
                    await DisplayAlert("Safe !!", "You have been marked Safe. Please proceed to fill the other details.", "OK");
                }
                else
                {
                    await DisplayAlert("Safe !!", "Your location data could not be updated. However you have been marked as Safe. Please proceed to fill the other details. You will be contacted soon.", "OK");
                }

                SafeSaveView p= new SafeSaveView(currentLat, currentLong, safeId);
               
                NavigationPage navigationPage = new NavigationPage(p);

                Application.Current.MainPage = navigationPage;

            }

            // Here the loading popup is removed only after the alerts and the page switch, whereas
            // the Help handler removes it before its alerts.
            await Navigation.RemovePopupPageAsync(loadingPage, true);
            btnsafe.IsEnabled = true;
            IsBusy = false;
        }

        private async void TapImagehelp_Tapped(object sender, EventArgs e)
        {
            // The button is disabled during the request so repeated taps do not post several Help
            // records.
            btnhelp.IsEnabled = false;
            IsBusy = true;
            LoadingPopupPage loadingPage = new LoadingPopupPage();
            await Navigation.PushPopupAsync(loadingPage, true);
            int helpRequestId = await SaveHelp();

            await Navigation.RemovePopupPageAsync(loadingPage, true);

            // SaveHelp returns 0 on a failed post, an error status or a non-integer body, so only
            // a positive id moves on to the details page.
            if (helpRequestId>0)
            {
                if (currentLat != "Null")
                {
                    await DisplayAlert("Help !!", "Your help request has been registered. You will be contacted soon", "OK");
                }
                else
                {
                    await DisplayAlert("Help !!", "Your location data could not be updated. However your request has been registered. Please proceed to fill the other details. You will be contacted soon.", "OK");
                }


                // helpId was stored by SaveHelp from the same response, so it equals helpRequestId
                // here.
                HelpSaveView p = new HelpSaveView(currentLat, currentLong, helpId);
                NavigationPage navigationPage = new NavigationPage(p);

                Application.Current.MainPage = navigationPage;
                
            }

            btnhelp.IsEnabled = true;
            IsBusy = false;
        }

        /// <summary>
        /// Same flow as MapView_AppearingCheckLocation without the geolocation check. Keep the two in
        /// step when changing pin or fallback logic.
        /// </summary>
        private async void MapView_Appearing(object sender, EventArgs e)
        {
            await GetReliefCentersFooter();
            if(currentLat == "Null")
            {
                LoadingPopupPage loadingPage = new LoadingPopupPage();
                await Navigation.PushPopupAsync(loadingPage, true);
                await GetLocation();

                await Navigation.RemovePopupPageAsync(loadingPage, true);
            }

            await GetReliefCenters();
            try
            {
                if (lst != null)
                {
                   
                    if (lst.Count > 0)
                    {
                        MyMap.Pins.Clear();
                        foreach (MapModel center in lst) {

                            center.phn = center.phn.Replace("Null", "");

                            var position = new Position(center.lat, center.lon); // Latitude, Longitude

                            MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));

                            mapPin = new CustomPin
                            {
                                Type = PinType.Place,
                                Position = position,
                                Label = center.name,
                                Address = center.phn,
                                phone = center.addr
                            };
                            MyMap.Pins.Add(mapPin);
                            mapPin.Clicked += MapPin_Clicked;
                        }

                        

                        MyMap.MapType = MapType.Street;
                    }
                    else
                    {
                        if (currentLat != "Null")
                        {
                            var position = new Position(Convert.ToDouble(currentLat, CultureInfo.InvariantCulture), Convert.ToDouble(currentLong, CultureInfo.InvariantCulture));
                            MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));
                            MyMap.MapType = MapType.Street;
                        }
                    }
                }
                else
                {
                    if (currentLat != "Null")
                    {
                        var position = new Position(Convert.ToDouble(currentLat, CultureInfo.InvariantCulture), Convert.ToDouble(currentLong, CultureInfo.InvariantCulture));
                        MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));
                        MyMap.MapType = MapType.Street;
                    }
                }
            }
            catch(Exception)
            {
                if (currentLat != "Null")
                {
                    var position = new Position(Convert.ToDouble(currentLat, CultureInfo.InvariantCulture), Convert.ToDouble(currentLong, CultureInfo.InvariantCulture));
                    MyMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Xamarin.Forms.Maps.Distance.FromMiles(5)));
                    MyMap.MapType = MapType.Street;
                   
                }
            }

            if (Login.userObj.RCAlert == 0)
            {
                userInfoModel.m_userId = Login.userObj.m_userId;
                userInfoModel.m_Name = Login.userObj.m_Name;
                userInfoModel.deviceIMEI = Login.userObj.deviceIMEI;
                userInfoModel.m_userMobileNumber = Login.userObj.m_userMobileNumber;
                userInfoModel.RCAlert = 1;
                userInfoModel.loginStatus = 1;
                userInfoModel.lat = currentLat;
                userInfoModel.lon = currentLong;
                DBManager.getSharedInstance().SaveUserInfoModel(userInfoModel);
                Login.userObj = userInfoModel;

                await UserDialogs.Instance.AlertAsync(new AlertConfig()
                {
                    Title = "Relief Center",
                    Message = "Please click relief center button to register.",
                    OkText= "OK"
                });
            }

        }

        private async void MapPin_Clicked(object sender, EventArgs e)
        {
            // The sender is the CustomPin the handler was attached to in the Appearing handlers.
            // Its crossed Address and phone fields are mapped back to phn and addr.
            CustomPin pin = sender as CustomPin;

            MapModel model = new MapModel();
            model.name = pin.Label;
            model.addr = pin.phone;
            model.phn = pin.Address;
            model.lat = pin.Position.Latitude;
            model.lon = pin.Position.Longitude;

            // The popup receives the current position as well, as text that may be "Null".
            await Navigation.PushPopupAsync(new PopupMapDetailsView(model,currentLat,currentLong));
        }

        /// <summary>
        /// Returns 1 when the request and parsing succeed, even if the body deserializes to null,
        /// and 3 after showing an alert on any exception; the callers here ignore the value and
        /// read lst instead. The status code is not checked, so an error body that is not a JSON
        /// list throws into the catch.
        /// </summary>
        public async Task<int> GetReliefCenters()
        {
            // The position goes into the query string exactly as stored, so "Null" reaches the
            // service when there is no fix.
            string url = srf.ServiceURL + "GetReliefCentersList?lat="+currentLat+"&lon="+currentLong+"&userId="+Login.userObj.m_userId;
            try
            {
                using HttpClient httpClient = new HttpClient();
                // Responses larger than 256,000 bytes make the request throw, which ends in the
                // alert below.
                httpClient.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(url);
                var response = await httpClient.GetAsync(uri);
                var json = await response.Content.ReadAsStringAsync();

                var centers = JsonConvert.DeserializeObject<List<MapModel>>(json);

                if (centers != null)
                {
                    lst = centers;
                }

                return 1;
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                return 3;
            }
        }

        /// <summary>
        /// Loads the banner shown under the map. A non-success status leaves the banner unchanged
        /// and still returns 1. The whole body of a successful response becomes the image source,
        /// through the string conversion Xamarin.Forms provides for ImageSource.
        /// </summary>
        public async Task<int> GetReliefCentersFooter()
        {
            string url = srf.ServiceURL + "GetBannerPath?lat=" + currentLat + "&lon=" + currentLong + "&userId=" + Login.userObj.m_userId;
            try
            {
                using HttpClient httpClient = new HttpClient();
                httpClient.MaxResponseContentBufferSize = 256000;

                var uri = new Uri(url);
                // Any failure ends in the same error alert as GetReliefCenters.
                HttpResponseMessage response = await httpClient.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {

                    using (HttpContent content = response.Content)
                    {
                        imgpath = await content.ReadAsStringAsync();
                        bannerfooter.Source = imgpath;

                    }
                }
                return 1;
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                return 3;
            }
        }

        /// <summary>
        /// Fills currentLat and currentLong from the device's geolocator, waiting up to 10 seconds
        /// for a fix with a desired accuracy of 50 metres. The result is 1 whenever it returns, so
        /// callers learn the outcome only from whether currentLat is still "Null".
        /// </summary>
        public async Task<int> GetLocation(int tries = 0)
        {
            try
            {
                var locator = CrossGeolocator.Current;
                if (locator.IsGeolocationEnabled)
                {

                    // The handler is added once, and it keeps overwriting the position after this
                    // method returns.
                    locator.PositionChanged -= Locator_PositionChanged;
                    locator.PositionChanged += Locator_PositionChanged;

                    locator.DesiredAccuracy = 50;

                    var position = await locator.GetPositionAsync(TimeSpan.FromSeconds(10));

                    // A null position leaves the fields unchanged; the user may be sent to enable
                    // GPS, but no retry follows.
                    if (position == null)
                    {
                        var confirm = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                        {
                            Title = "Location",
                            Message = "Please check location service is on with high accuracy.",
                            OkText = "OK",
                            CancelText = "Cancel",
                        });
                        if (confirm)
                        {
                            await DependencyService.Get<IAndroidMethods>(DependencyFetchTarget.NewInstance).EnableGPSIfNot();
                        }

                        return 1;
                    }

                    // Invariant culture keeps a dot as the decimal separator, matching the
                    // InvariantCulture parsing in the Appearing handlers.
                    currentLat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                    currentLong = position.Longitude.ToString(CultureInfo.InvariantCulture);
                }
                else if (tries < 3)
                {
                    // When geolocation is off, or when an exception occurs after the alert below,
                    // the method calls itself again, three times at most. It returns once a fix, a
                    // null result or the last try is reached.
                    await GetLocation(tries + 1);
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Location", "Check Location Service is on.", "OK");
                if (tries < 3)
                {
                    await GetLocation(tries + 1);
                }
            }

            return 1;
        }

        /// <summary>
        /// When the locator raises PositionChanged, the latest non-null position replaces the
        /// stored text, in the same invariant format as GetLocation. This can happen after
        /// Disappearing has reset the fields, so a later Appearing may find a position and skip
        /// GetLocation.
        /// </summary>
        void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            var position = e.Position;

            if (position != null)
            {
                currentLat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                currentLong = position.Longitude.ToString(CultureInfo.InvariantCulture);
            }

        }

        /// <summary>
        /// Returning true consumes the back press, so the page is never popped. The close question
        /// runs later on the main thread because this override must return synchronously, and
        /// CloseApp runs only if the user answers Yes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var confirm = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Relief Center",
                    Message = "Do you want to close app ?",
                    OkText = "Yes",
                    CancelText = "No",
                });
                if (confirm)
                {
                    DependencyService.Get<IAndroidMethods>(DependencyFetchTarget.NewInstance).CloseApp();
                }
            });
            return true;
        }

        /// <summary>
        /// Posts a Help record built from Login.userObj and the stored position, and returns the id
        /// read from the response body, which is also kept in helpId. An empty position is turned
        /// into "Null" first, so the service sees a single marker for no fix.
        /// </summary>
        public async Task<int> SaveHelp()
        {
            if(currentLat == "")
            {
                currentLat = "Null";
                currentLong = "Null";
            }
            int reliefCenterId = 0;
            // An RCID of 0 falls back to the user's own id; for example, RCID 0 with m_userId 42
            // sends "42" as both createdBy and reliefcenterId, while RCID 7 sends "7".
            if (Login.userObj.RCID == 0)
            {
                reliefCenterId = Login.userObj.m_userId;
            }
            else
            {
                reliefCenterId = Login.userObj.RCID;
            }
            int i = 0;
            SaveHelpModel saveHelpModel = new SaveHelpModel();
            saveHelpModel.name = Login.userObj.m_Name;
            saveHelpModel.IMEIno = Login.userObj.deviceIMEI;
            saveHelpModel.mobile = Login.userObj.m_userMobileNumber;
            saveHelpModel.lat = currentLat;
            saveHelpModel.lon = currentLong;

            // Local device time in day-month-year order with a 24-hour clock, to the minute.
            saveHelpModel.timestamp = DateTime.Now.ToString("dd-MM-yyyy HH:mm");
            saveHelpModel.createdBy = reliefCenterId.ToString();
            saveHelpModel.userId = "0";
            saveHelpModel.reliefcenterId = reliefCenterId.ToString();

            string url = srf.ServiceURL + "SaveHelpDetails";
            try
            {
                using HttpClient httpClient = new HttpClient();
                var content = new StringContent(JsonConvert.SerializeObject(saveHelpModel), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync(url, content);

                // A non-success status skips the body and falls through to return 0 with no alert,
                // and helpId keeps its earlier value.
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent responseContent = response.Content)
                    {
                        // The body must be plain integer text; anything else throws a
                        // FormatException, which the catch turns into an alert and a result of 0.
                        i = Convert.ToInt32(await responseContent.ReadAsStringAsync());
                        helpId = i;
                        return i;
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                i = 0;
            }

            return i;
        }

        /// <summary>
        /// Follows the same steps as SaveHelp, posting the same SaveHelpModel shape to
        /// SaveSafeUserDetails and keeping the returned id in safeId for SafeSaveView.
        /// </summary>
        public async Task<int> SaveSafe()
        {
            if (currentLat == "")
            {
                currentLat = "Null";
                currentLong = "Null";
            }
            int reliefCenterId = 0;
            if (Login.userObj.RCID == 0)
            {
                reliefCenterId = Login.userObj.m_userId;
            }
            else
            {
                reliefCenterId = Login.userObj.RCID;
            }
            int i = 0;
            SaveHelpModel saveHelpModel = new SaveHelpModel();
            saveHelpModel.name = Login.userObj.m_Name;
            saveHelpModel.IMEIno = Login.userObj.deviceIMEI;
            saveHelpModel.mobile = Login.userObj.m_userMobileNumber;
            saveHelpModel.lat = currentLat;
            saveHelpModel.lon = currentLong;
            saveHelpModel.timestamp = DateTime.Now.ToString("dd-MM-yyyy HH:mm");
            saveHelpModel.createdBy = reliefCenterId.ToString();
            saveHelpModel.userId = "0";
            saveHelpModel.reliefcenterId = reliefCenterId.ToString();


            string url = srf.ServiceURL + "SaveSafeUserDetails";
            try
            {
                using HttpClient httpClient = new HttpClient();
                var content = new StringContent(JsonConvert.SerializeObject(saveHelpModel), Encoding.UTF8, "application/json");

                HttpResponseMessage response = await httpClient.PostAsync(url, content);

                // As in SaveHelp, an error status returns 0 without an alert, and a non-integer
                // body ends in the alert below.
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent responseContent = response.Content)
                    {
                        i = Convert.ToInt32(await responseContent.ReadAsStringAsync());
                        safeId = i;
                        return i;
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                i = 0;
            }

            return i;
        }
    }
}
