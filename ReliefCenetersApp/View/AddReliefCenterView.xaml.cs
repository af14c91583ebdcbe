/*
 * Registers a relief center from a form page. The constructor reads device details, starts a
 * background location lookup, wires the tap, picker and text-length handlers, and loads the state
 * list before preselecting picker index 18. Choosing a state reloads the district picker with only
 * that state's districts. A photo from the gallery or camera is kept in photoPath. The save tap
 * checks the name, state, district and first contact, asks for confirmation, uploads the photo,
 * and then calls SaveData. SaveData posts JSON to the service, stores the returned id in the local
 * user record, and the page then switches the app to the map page. IsBusy is shared by the three
 * network methods, so only one of them runs at a time.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using ReliefCenetersApp.Model;
using ReliefCenetersApp.Interface;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using System.Threading.Tasks;
using System.IO;
using System.Text;


namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddReliefCenterView : ContentPage
    {
        Geocoder geoCoder;
        /// <summary>
        /// Latitude and longitude as invariant-culture strings. They hold the literal "Null" until
        /// a position arrives and are sent in that form by SaveData.
        /// </summary>
        string currentLat = "Null";
        string currentLong = "Null";
        /// <summary>
        /// Supplies the ServiceURL base to which each endpoint name is appended.
        /// </summary>
        ServiceRefrenceString srf = new ServiceRefrenceString();
        /// <summary>
        /// Set from the first '/'-separated part of the device details string. It is sent with each
        /// save.
        /// </summary>
        string IMEI = "";
        string deviceinfo = "";
        string phn = "";
        /// <summary>
        /// File-name part of the camera photo's path. It is used as the upload name for camera
        /// shots.
        /// </summary>
        string cameraimageName = "";
        /// <summary>
        /// Full local path of the chosen image, or "" when none is chosen. The save handler swaps
        /// it for the bare upload name before SaveData and restores it if the save fails.
        /// </summary>
        string photoPath = "";
        /// <summary>
        /// Parallel to statepicker.Items: entry i holds the id of picker item i. Entry 0 is always
        /// the "*" placeholder, so the handler can skip header rows.
        /// </summary>
        List<string> stateIdCollection = new List<string>();
        /// <summary>
        /// Id of the chosen state, or 0 when none is chosen. Save requires a nonzero value, and
        /// BindDropdowndistrict filters districts by it.
        /// </summary>
        private int state;
        private string stateName = "";
        private int stateIndex;
        /// <summary>
        /// Parallel to districtpicker.Items, with the same "*" placeholder at index 0.
        /// </summary>
        List<string> districtIdCollection = new List<string>();
        /// <summary>
        /// Id of the chosen district, or 0 when none is chosen. Save refuses to proceed while it is
        /// 0.
        /// </summary>
        private int district;
        private string districtName = "";
        private int districtIndex;
        /// <summary>
        /// Tap counter. A guarded action runs only while it is 0 and then raises it to 1. Failure
        /// paths and the Appearing handler put it back to 0.
        /// </summary>
        private int Isclicked;
        /// <summary>
        /// Holds "Gallery" or "Camera" for the last image source. The save handler uses it to
        /// choose the upload file name.
        /// </summary>
        string actionName = "";
        /// <summary>
        /// Filled and persisted only after a successful save, and then it becomes Login.userObj.
        /// </summary>
        UserInfoModel userInfoModel = new UserInfoModel();
        public AddReliefCenterView()
        {
            InitializeComponent();
            geoCoder = new Geocoder();
            // The device string is split on '/'. For "abc/123", IMEI becomes "abc" and phn becomes
            // "123". With no '/', both get the whole string.
            string device = DependencyService.Get<IDeviceInfo>().deviceDetails();
            IMEI = device.Split('/').First();
            phn = device.Split('/').Last();
            // GetLocation is async void, so the constructor carries on while the position is
            // fetched and retried.
            GetLocation();
            TapGestureRecognizer tapImagecancel = new TapGestureRecognizer();
            tapImagecancel.Tapped += TapImagecancel_Tapped;
            imgbtncancel.GestureRecognizers.Add(tapImagecancel);
            TapGestureRecognizer tapImagesave = new TapGestureRecognizer();
            tapImagesave.Tapped += TapImagesave_Tapped;
            imgbtnsave.GestureRecognizers.Add(tapImagesave);
            TapGestureRecognizer tapImageclick = new TapGestureRecognizer();
            tapImageclick.Tapped += TapImageclick_Tapped;
            imgclick.GestureRecognizers.Add(tapImageclick);
            TapGestureRecognizer tapImagerc = new TapGestureRecognizer();
            tapImagerc.Tapped += TapImagerc_Tapped;
            imgrc.GestureRecognizers.Add(tapImagerc);
            this.Appearing += AddReliefCenterView_Appearing;
            statepicker.SelectedIndexChanged += Statepicker_SelectedIndexChanged;
            districtpicker.SelectedIndexChanged += Districtpicker_SelectedIndexChanged;
            // Runs after construction on the UI thread. Setting SelectedIndex raises
            // Statepicker_SelectedIndexChanged, which replaces state with the id stored at index
            // 18 and loads that state's districts. The literal 18 written to state here is
            // therefore overwritten. The preselect is skipped when BindDropdownstate returns 0
            // (busy or failed).
            Device.BeginInvokeOnMainThread(async () => {
                if (await BindDropdownstate() > 0)
                {
                    statepicker.SelectedIndex = state = stateIndex = 18;
                }
            });
            txtc1.TextChanged += Txtc1_TextChanged;
            txtc2.TextChanged += Txtc2_TextChanged;
            txtc3.TextChanged += Txtc3_TextChanged;
            txtaddr.TextChanged += Txtaddr_TextChanged;
            txtcapacity.TextChanged += Txtcapacity_TextChanged;
        }

        /// <summary>
        /// Caps capacity at 5 characters by removing the last one. Assigning Text raises
        /// TextChanged again, so pasting 7 characters trims to 6 and then to 5.
        /// </summary>
        private void Txtcapacity_TextChanged(object sender, TextChangedEventArgs e)
        {
            var msg = txtcapacity.Text;
            if (msg.Length > 5)
            {
                msg = msg.Remove(msg.Length - 1);
                txtcapacity.Text = msg;
            }
        }

        /// <summary>
        /// Same trimming rule for the address, with a 100-character limit.
        /// </summary>
        private void Txtaddr_TextChanged(object sender, TextChangedEventArgs e)
        {
            var msg = txtaddr.Text;
            if (msg.Length > 100)
            {
                msg = msg.Remove(msg.Length - 1);
                txtaddr.Text = msg;
            }
        }

        /// <summary>
        /// Same trimming rule for the third contact number, with a 15-character limit.
        /// </summary>
        private void Txtc3_TextChanged(object sender, TextChangedEventArgs e)
        {
            var msg = txtc3.Text;
            if (msg.Length > 15)
            {
                msg = msg.Remove(msg.Length - 1);
                txtc3.Text = msg;
            }
        }

        /// <summary>
        /// Same trimming rule for the second contact number, with a 15-character limit.
        /// </summary>
        private void Txtc2_TextChanged(object sender, TextChangedEventArgs e)
        {
            var msg = txtc2.Text;
            if (msg.Length > 15)
            {
                msg = msg.Remove(msg.Length - 1);
                txtc2.Text = msg;
            }
        }

        /// <summary>
        /// Same trimming rule for the first contact number, with a 15-character limit.
        /// </summary>
        private void Txtc1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var msg = txtc1.Text;
            if (msg.Length > 15)            
            {
                msg = msg.Remove(msg.Length - 1);
                txtc1.Text = msg;
            }
        }

        /// <summary>
        /// Maps the picked row to its id through districtIdCollection. Index 0 is the placeholder
        /// or "no records" row and gives district 0. Index -1, which happens when the items are
        /// cleared, also gives 0.
        /// </summary>
        private async void Districtpicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = districtpicker.SelectedIndex;
            if (selectedIndex != -1)
            {
                if (selectedIndex == 0)
                {
                    district = 0;
                    districtIndex = 0;
                    return;
                }
                else
                {
                    string selectedName = districtpicker.Items[selectedIndex];
                    string selectedId = districtIdCollection.ElementAt(selectedIndex);
                    // A "*" id marks a header row, so the previous selection is left unchanged.
                    if (selectedId != "*")
                    {
                        district = Convert.ToInt32(selectedId);
                        districtIndex = selectedIndex;
                        districtName = selectedName;
                    }
                }
            }
            else
            {
                district = 0;
                districtIndex = 0;
            }
        }
        /// <summary>
        /// Works like the district handler, but a real state pick also reloads the district list
        /// for the new state id.
        /// </summary>
        private async void Statepicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = statepicker.SelectedIndex;
            if (selectedIndex != -1)
            {
                if (selectedIndex == 0)
                {
                    state = 0;
                    stateIndex = 0;
                    return;
                }
                else
                {
                    string selectedName = statepicker.Items[selectedIndex];
                    string selectedId = stateIdCollection.ElementAt(selectedIndex);
                    if (selectedId != "*")
                    {
                        state = Convert.ToInt32(selectedId);
                        stateIndex = selectedIndex;
                        stateName = selectedName;
                    }
                    // Runs after state has been updated, because BindDropdowndistrict filters by
                    // the current value of state.
                    await BindDropdowndistrict();
                }
            }
            else
            {
                state = 0;
                stateIndex = 0;
            }
        }

        /// <summary>
        /// Opens the full-size image only on the first tap after a reset. The counter goes back to
        /// 0 through Appearing when this page shows again after the modal closes.
        /// </summary>
        private void TapImagerc_Tapped(object sender, EventArgs e)
        {
            if (Isclicked == 0)
            {
                Isclicked = Isclicked + 1;
                if (photoPath != "")
                {
                    Navigation.PushModalAsync(new ImageView(photoPath));
                }
            }
        }
        /// <summary>
        /// Chooses a photo from the gallery or the camera and shows it in imgrc.
        /// </summary>
        private async void TapImageclick_Tapped(object sender, EventArgs e)
        {
            Isclicked = 0;
            try
            {
                // Without camera permission, this only requests it and returns. The user must tap
                // again once permission is granted.
                if (!DependencyService.Get<IPermissions>().GetCameraPermission())
                {
                    await DependencyService.Get<IPermissions>().SetCameraPermissionAsync();
                    return;
                }
                else
                {
                    if (Isclicked == 0)
                    {
                        Isclicked = Isclicked + 1;
                        string action = await DisplayActionSheet("Select Image From", "Cancel", null, "Gallery", "Camera");
                        if (action == "Gallery")
                        {
                            actionName = "Gallery";
                            await CrossMedia.Current.Initialize();
                            // Gallery photos are compressed to quality 75. A cancelled pick
                            // returns null, and photoPath then keeps its old value.
                            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                CompressionQuality = 75
                            });
                            if (file == null)
                                return;
                            photoPath = file.Path;
                            // The stream factory reads the file's stream and then disposes the
                            // MediaFile, so the image can be read once from this source.
                            imgrc.Source = ImageSource.FromStream(() =>
                            {
                                var stream = file.GetStream();
                                file.Dispose();
                                return stream;
                            });
                        }
                        if (action == "Camera")
                        {
                            try
                            {
                                actionName = "Camera";
                                await CrossMedia.Current.Initialize();

                                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                                {
                                    await DisplayAlert("No Camera", "No camera available.", "OK");
                                    return;
                                }

                                // The photo is saved in the "helpme" directory under a 14-digit
                                // local timestamp name ending in ".png".
                                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                                {
                                    Directory = "helpme",
                                    CompressionQuality = 75,
                                    Name = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"
                                });

                                if (file == null)
                                    return;
                                else
                                {
                                    photoPath = file.Path;
                                    // Keeps the last '/' segment as the name under which the save
                                    // handler uploads a camera shot.
                                    cameraimageName = photoPath.Split('/').Last();
                                    imgrc.Source = null;
                                    imgrc.Source = ImageSource.FromFile(photoPath);
                                    // The last of the three assignments decides what is shown: the
                                    // stream from the captured file.
                                    imgrc.Source = ImageSource.FromStream(() =>
                                    {
                                        var stream = file.GetStream();
                                        file.Dispose();
                                        return stream;
                                    });
                                    return;
                                }
                            }
                            catch (Exception)
                            {
                                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                                return;
                            }
                        }
                        return;
                    }
                }
            }
            catch (Exception)
            {
                Isclicked = 0;
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
            }
        }
        /// <summary>
        /// Copies a stream into a byte array, 16 KB at a time, until Read returns 0. An empty
        /// stream gives an empty array.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Validates the fields in this order: name, state, district, first contact. The first
        /// failing check shows its alert and stops. After confirmation, it shows the loading popup,
        /// uploads the photo through ISendPicture, and calls SaveData.
        /// </summary>
        private async void TapImagesave_Tapped(object sender, EventArgs e)
        {
            Isclicked = 0;
            LoadingPopupPage loadingPage = new LoadingPopupPage();
            try
            {
                if (Isclicked == 0)
                {
                    Isclicked = Isclicked + 1;
                    if(txtname.Text != "")
                    {
                        if(state != 0)
                        {
                            if(district != 0)
                            {
                                if(txtc1.Text != "")
                                {                                    
                                    bool answer = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Title = "Save", Message = "Do you want to Save?", OkText = "Yes", CancelText = "No" });
                                    if (answer)
                                    {
                                        await Navigation.PushPopupAsync(loadingPage, true);
                                        // Kept so that a failed save can restore the original path
                                        // and a retry uploads the same image again.
                                        string pickedPath = photoPath;
                                        if (photoPath == "")
                                        {
                                            // SaveData turns "Null" into the photo name "Null",
                                            // because it has no '/' to split on.
                                            photoPath = "Null";
                                        }
                                        else
                                        {
                                            // Gallery picks are sent under a freshly made
                                            // timestamp name. Camera shots reuse the name given
                                            // when the photo was taken. In both cases photoPath
                                            // is replaced by the bare file name before SaveData
                                            // runs, and set back if the save fails.
                                            if (actionName == "Gallery")
                                            {
                                                string Photofile = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                                                DependencyService.Get<ISendPicture>().sendImageCamera(photoPath, Photofile);
                                                photoPath = Photofile;
                                            }
                                            else
                                            {
                                                DependencyService.Get<ISendPicture>().sendImageCamera(photoPath, cameraimageName);
                                                photoPath = cameraimageName;
                                            }
                                        }
                                        // SaveData returns the new id, or 0 on any failure. Only a
                                        // positive id leaves the page.
                                        if (await SaveData() > 0)
                                        {
                                            Isclicked = 0;
                                            await Navigation.RemovePopupPageAsync(loadingPage);
                                            await DisplayAlert("Registered", "Thank you for your support.We have registered your details.We will get in touch with you soon.", "OK");
                                            // Replacing MainPage discards this page and its
                                            // navigation stack.
                                            NavigationPage gotoMainPage = new NavigationPage(new MapView());
                                            Application.Current.MainPage = gotoMainPage;
                                        }
                                        else
                                        {
                                            photoPath = pickedPath;
                                            Isclicked = 0;
                                        }
                                    }
                                    else
                                    {
                                        Isclicked = 0;
                                    }
                                }
                                else
                                {
                                    await DisplayAlert("Alert!", "Please enter contact number.", "OK");
                                    Isclicked = 0;
                                }
                            }
                            else
                            {
                                Isclicked = 0;
                                await DisplayAlert("Alert!", "Please select district.", "OK");
                            }
                        }
                        else
                        {
                            Isclicked = 0;
                            await DisplayAlert("Alert!", "Please select state.", "OK");
                        }
                    }
                    else
                    {
                        Isclicked = 0;
                        await DisplayAlert("Alert!", "Please enter relief center name.", "OK");
                    }
                }
                // Closes the popup on the paths that pushed it and have not yet closed it.
                if (PopupNavigation.Instance.PopupStack.Contains(loadingPage))
                {
                    await Navigation.RemovePopupPageAsync(loadingPage);
                }
            }
            catch (Exception)
            {
                // The photo upload failed, for example with the network down.
                Isclicked = 0;
                if (PopupNavigation.Instance.PopupStack.Contains(loadingPage))
                {
                    await Navigation.RemovePopupPageAsync(loadingPage);
                }
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
            }
        }

        /// <summary>
        /// Discards the form without saving and makes a fresh map page the app's root.
        /// </summary>
        private void TapImagecancel_Tapped(object sender, EventArgs e)
        {
            Isclicked = 0;
            if (Isclicked == 0)
            {
                Isclicked = Isclicked + 1;

                NavigationPage gotoMainPage = new NavigationPage(new MapView());
                Application.Current.MainPage = gotoMainPage;
            }
        }

        /// <summary>
        /// Resets the tap counter whenever the page shows again, for example after the image viewer
        /// is closed.
        /// </summary>
        private async void AddReliefCenterView_Appearing(object sender, EventArgs e)
        {
            Isclicked = 0;
        }
        /// <summary>
        /// On a null position or any exception, this calls itself again, three times at most.
        /// PositionChanged stays subscribed once.
        /// </summary>
        public async void GetLocation(int tries = 0)
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.PositionChanged -= Locator_PositionChanged;
                locator.PositionChanged += Locator_PositionChanged;
                // Requests accuracy within 50 meters.
                locator.DesiredAccuracy = 50;
                var position = await locator.GetPositionAsync();

                if (position == null)
                {
                    if (tries < 3)
                    {
                        // The retry is not awaited. With tries starting at 0, attempts run with
                        // tries 0, 1, 2 and 3, and the check stops further calls at 3.
                        GetLocation(tries + 1);
                    }
                    return;
                }

                // Invariant culture keeps '.' as the decimal separator on every device locale, so
                // 12.5 never becomes "12,5".
                currentLat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                currentLong = position.Longitude.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                if (tries < 3)
                {
                    GetLocation(tries + 1);
                }
            }
        }

        /// <summary>
        /// Keeps the latest reported position, so a fix that arrives after GetLocation still
        /// reaches SaveData.
        /// </summary>
        private void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            var position = e.Position;
            if (position != null)
            {
                currentLat = position.Latitude.ToString(CultureInfo.InvariantCulture);
                currentLong = position.Longitude.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the default back navigation is
        /// replaced by the new map root.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            NavigationPage gotoMainPage = new NavigationPage(new MapView());
            Application.Current.MainPage = gotoMainPage;
            return true;
        }
        /// <summary>
        /// Fills blank fields and posts the relief center to the SaveReliefCenter endpoint. It
        /// returns the id from the server, or 0 when busy, offline, on a non-success status, or on
        /// an exception.
        /// </summary>
        public async Task<int> SaveData()
        {
            if (currentLat == "")
            {
                currentLat = "Null";
                currentLong = "Null";
            }
            string photoName = "";
            if (photoPath == "")
            {
                photoName = "Null";
            }
            else
            {
                photoName = photoPath.Split('/').Last();
            }
            int Id = 0;
            // These blank-field placeholders are written back into the entries, so the user sees
            // "Null" or "0" on screen after a failed attempt.
            if (txtaddr.Text == "")
            {
                txtaddr.Text = "Null";
            }
            if (txtc1.Text == "")
            {
                txtc1.Text = "Null";
            }
            if (txtc2.Text == "")
            {
                txtc2.Text = "Null";
            }
            if (txtc3.Text == "")
            {
                txtc3.Text = "Null";
            }
            if (txtcapacity.Text == "")
            {
                txtcapacity.Text = "0";
            }
            if (txtemail.Text == "")
            {
                txtemail.Text = "Null";
            }
            if (txtname.Text == "")
            {
                txtname.Text = "Null";
            }
            SaveReliefCenterModel saveReliefCenterModel = new SaveReliefCenterModel();
            saveReliefCenterModel.reliefCenter_Name = txtname.Text;
            // The contact-person name fields are always sent as "0". Only the phone numbers come
            // from the form.
            saveReliefCenterModel.rcContactPerson_First = "0";
            saveReliefCenterModel.rcContactPersonFirstPhone_No = txtc1.Text;
            saveReliefCenterModel.rcContactPerson_Secound = "0";
            saveReliefCenterModel.rcContactPersonSecoundPhone_No = txtc2.Text;
            saveReliefCenterModel.rcContactPerson_Third = "0";
            saveReliefCenterModel.rcContactPersonThirdPhone_No = txtc3.Text;
            saveReliefCenterModel.reliefCenter_Address = txtaddr.Text;
            saveReliefCenterModel.reliefCenterUser_Name = "Null";
            saveReliefCenterModel.reliefCenterUserMobile_No = Login.userObj.m_userMobileNumber;
            saveReliefCenterModel.reliefCenterUser_Lat = currentLat;
            saveReliefCenterModel.reliefCenterUser_Lon = currentLong;
            saveReliefCenterModel.reliefCenterUserIMEI_no = IMEI;
            // Local time in "dd-MM-yyyy HH:mm" form, for example 05-03-2021 14:07.
            saveReliefCenterModel.reliefCenterUserTime_Stamp = DateTime.Now.ToString("dd-MM-yyyy HH:mm");
            saveReliefCenterModel.reliefCenterImage_Path = photoName;
            saveReliefCenterModel.state_Id = state.ToString();
            saveReliefCenterModel.state_Name = stateName;
            saveReliefCenterModel.district_Id = district.ToString();
            saveReliefCenterModel.district_Name = districtName;
            saveReliefCenterModel.reliefCenter_Capacity = txtcapacity.Text;
            saveReliefCenterModel.relifCenterEmail_Id = txtemail.Text;
            saveReliefCenterModel.reliefCenter_Lat = currentLat;
            saveReliefCenterModel.reliefCenter_Lon = currentLong;
            saveReliefCenterModel.userId = Login.userObj.m_userId.ToString();
            // Checked after the model is built. If a dropdown load is still running, this returns
            // 0 and the caller treats it as a failed save.
            if (IsBusy)
                return 0;
            IsBusy = true;
            var serviceURI = srf.ServiceURL + "SaveReliefCenter";
            try
            {
                // Checks reachability of a fixed remote host on port 80 with a 10-second limit
                // before posting.
                if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", 80, 10000))
                {
                    using HttpClient service = new HttpClient();
                    service.Timeout = TimeSpan.FromSeconds(10);
                    var jsonContent = JsonConvert.SerializeObject(saveReliefCenterModel);
                    var httpContent = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await service.PostAsync(serviceURI, httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        using (HttpContent content = response.Content)
                        {
                            // The response body must be a bare integer. Any other text throws, and
                            // the catch then returns 0.
                            Id = Convert.ToInt32(await content.ReadAsStringAsync());
                            IsBusy = false;

                            // Copies the logged-in user and adds the new relief center id, a login
                            // status of 1 and the current coordinates. It then persists the copy
                            // through DBManager and makes it the session user.
                            userInfoModel.m_userId = Login.userObj.m_userId;
                            userInfoModel.m_Name = Login.userObj.m_Name;
                            userInfoModel.deviceIMEI = Login.userObj.deviceIMEI;
                            userInfoModel.m_userMobileNumber = Login.userObj.m_userMobileNumber;
                            userInfoModel.RCAlert = Login.userObj.RCAlert;
                            userInfoModel.RCID = Id;
                            userInfoModel.loginStatus = 1;
                            userInfoModel.lat = currentLat;
                            userInfoModel.lon = currentLong;
                            DBManager.getSharedInstance().SaveUserInfoModel(userInfoModel);
                            Login.userObj = userInfoModel;
                        }
                    }
                }
                else
                {
                    await DisplayAlert("Alert!", "Please Check Internet Connection and try again!!!", "OK");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                Id = 0;
            }
            finally
            {
                IsBusy = false;
            }
            return Id;
        }

        /// <summary>
        /// Fills the state picker from GetStateList. Row 0 is a placeholder, and the ids are kept
        /// in stateIdCollection at the same indexes. It returns 1 whenever the request completes,
        /// even with an empty list. It returns 0 when busy or when an exception occurs.
        /// </summary>
        public async Task<int> BindDropdownstate()
        {
            // A response over 256000 bytes makes the read fail. The catch then shows an alert and
            // returns 0.
            HttpClient client = new HttpClient() { MaxResponseContentBufferSize = 256000 };
            var serviceURI = srf.ServiceURL + "GetStateList?userId=" + Login.userObj.m_userId;
            // The flag is checked and set together, so a second caller sees IsBusy and returns 0
            // instead of starting another request.
            lock (this)
            {
                if (IsBusy)
                    return 0;
                IsBusy = true;
            }
            try
            {
                var response = await client.GetAsync(serviceURI);
                var responseStr = await response.Content.ReadAsStringAsync();
                List<stateModel> states = JsonConvert.DeserializeObject<List<stateModel>>(responseStr);
                if (states != null)
                {
                    if (states.Count() != 0 && states != null)
                    {
                        if (statepicker != null)
                        {
                            statepicker.Items.Clear();
                            stateIdCollection.Clear();
                            stateIdCollection.Add("*");
                            statepicker.Items.Add("-- Select State --");
                            foreach (stateModel state in states)
                            {
                                stateIdCollection.Add(state.stateId.ToString());
                                statepicker.Items.Add(state.stateName);
                            }
                        }
                    }
                    else
                    {
                        // An empty list leaves a single "no records" row whose id is "*", so
                        // selecting it sets nothing.
                        statepicker.Items.Clear();
                        stateIdCollection.Clear();
                        stateIdCollection.Add("*");
                        statepicker.Items.Add("-- No records found --");
                    }
                }
                else
                {
                    statepicker.Items.Clear();
                    stateIdCollection.Clear();
                    stateIdCollection.Add("*");
                    statepicker.Items.Add("-- No records found --");
                }
                return 1;
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.", "OK");
                return 0;
            }
            finally
            {
                IsBusy = false;
                client.Dispose();
            }
        }

        /// <summary>
        /// Loads every district from DistrictList and keeps only those whose stateId equals the
        /// current state. For example, with state 5 and districts in states 4, 5 and 5, the picker
        /// shows the placeholder plus two rows.
        /// </summary>
        public async Task<int> BindDropdowndistrict()
        {
            HttpClient client = new HttpClient() { MaxResponseContentBufferSize = 256000 };
            var serviceURI = srf.ServiceURL + "DistrictList?userId=" + Login.userObj.m_userId;
            lock (this)
            {
                if (IsBusy)
                    return 0;
                IsBusy = true;
            }
            try
            {
                var response = await client.GetAsync(serviceURI);
                var responseStr = await response.Content.ReadAsStringAsync();
                List<districtModel> districts = JsonConvert.DeserializeObject<List<districtModel>>(responseStr);
                if (districts != null)
                {
                    if (districts.Count() != 0 && districts != null)
                    {
                        if (districtpicker != null)
                        {
                            districtpicker.Items.Clear();
                            districtIdCollection.Clear();
                            districtIdCollection.Add("*");
                            districtpicker.Items.Add("-- Select District --");
                            // When no district matches, only the "-- Select District --"
                            // placeholder remains, and save stays blocked at the district check.
                            foreach (districtModel district in districts.Where(p => p.stateId == state))
                            {
                                districtIdCollection.Add(district.districtId.ToString());
                                districtpicker.Items.Add(district.districtName);
                            }
                        }
                    }
                    else
                    {
                        districtpicker.Items.Clear();
                        districtIdCollection.Clear();
                        districtIdCollection.Add("*");
                        districtpicker.Items.Add("-- No records found --");
                    }
                }
                else
                {
                    districtpicker.Items.Clear();
                    districtIdCollection.Clear();
                    districtIdCollection.Add("*");
                    districtpicker.Items.Add("-- No records found --");
                }
                return 1;
            }
            catch (Exception)
            {
                await DisplayAlert("Relief Desk", "This action could not be performed now.", "OK");
                return 0;
            }
            finally
            {
                IsBusy = false;
                client.Dispose();
            }
        }

        /// <summary>
        /// Resets every entry to "". The chained assignment sets state, district, both indexes and
        /// both picker selections to 0, which raises the picker handlers with index 0.
        /// </summary>
        public void clearData()
        {
            txtname.Text = txtemail.Text = txtcapacity.Text = txtc3.Text = txtc2.Text = txtc1.Text = txtaddr.Text = "";
            statepicker.SelectedIndex = state = districtpicker.SelectedIndex = district = stateIndex = districtIndex = 0;
            Isclicked = 0;
        }
    }
}
