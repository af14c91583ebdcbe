/*
 * Lets the user attach an optional photo, from the gallery or the camera, and a head count to a
 * saved help request, then confirms, uploads the photo and posts the details before returning to
 * the map. The fields photoPath, actionName and cameraimageName carry the picked image from the
 * tap-to-pick handler to the save handler, which turns the local path into an upload name before
 * UpdateHelp reads it. The isclicked counter is shared by the save and zoom handlers to block
 * repeat taps, and every Appearing event clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ReliefCenetersApp.Interface;
using ReliefCenetersApp.Model;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpSaveView : ContentPage
    {
        ServiceRefrenceString srf = new ServiceRefrenceString();
        /// <summary>
        /// File name part of the camera photo's path, set only by the camera branch and used as the
        /// upload name for camera photos.
        /// </summary>
        private string cameraimageName = "";
        /// <summary>
        /// Full local path of the picked or taken photo, empty until one is chosen; during a save
        /// it briefly holds the upload name instead.
        /// </summary>
        private string photoPath = "";
        private string currentLat = "";
        private string currentLong = "";
        Geocoder geoCoder;
        private System.Collections.Generic.List<string> statusIdCollection = new System.Collections.Generic.List<string>();
        int status, statusIndex;
        /// <summary>
        /// Tap guard: 0 means free, any other value blocks save and zoom until it is reset.
        /// </summary>
        int isclicked;
        /// <summary>
        /// Last action sheet choice; "Gallery" makes save build a fresh upload name, any other
        /// value makes it use cameraimageName.
        /// </summary>
        string actionName = "";
        /// <summary>
        /// Sent to the service as userId when the details are updated.
        /// </summary>
        int helpId = 0;
        /// <summary>
        /// The coordinates arrive as strings and are passed unchanged into the update.
        /// </summary>
        public HelpSaveView(string currlat,string currlon,int SavedId)
        {
            InitializeComponent();
            helpId = SavedId;
            currentLat = currlat;
            currentLong = currlon;
            var tapimageasset = new TapGestureRecognizer();
            tapimageasset.Tapped += TapImageasset_Tapped;
            imgclick.GestureRecognizers.Add(tapimageasset);
            var tapimagezoom = new TapGestureRecognizer();
            tapimagezoom.Tapped += TapImagezoom_Tapped;
            imgrc.GestureRecognizers.Add(tapimagezoom);

            var tapimagesave = new TapGestureRecognizer();
            tapimagesave.Tapped += TapImageSave_Tapped;
            imgbtnsave.GestureRecognizers.Add(tapimagesave);

            var tapimagecancel = new TapGestureRecognizer();
            tapimagecancel.Tapped += TapImagecancel_Tapped;
            imgbtncancel.GestureRecognizers.Add(tapimagecancel);
            // Clearing isclicked on Appearing unblocks taps when the page shows again, for example
            // after the zoom view is closed.
            this.Appearing += HelpSaveView_Appearing;
        }

        private void TapImagecancel_Tapped(object sender, EventArgs e)
        {
            // Replaces the whole main page with a new map root rather than popping this page.
            NavigationPage navigationPage = new NavigationPage(new MapView());
            App.Current.MainPage = navigationPage;
        }

        /// <summary>
        /// Tapping save runs only while isclicked is 0, so repeated taps during the confirm dialog
        /// or upload start no second request. Every outcome that returns to this screen resets it
        /// to 0, and a failed save keeps the photo's path for the next try.
        /// </summary>
        private async void TapImageSave_Tapped(object sender, EventArgs e)
        {
            var loadingPage = new LoadingPopupPage();
            if (isclicked == 0)
            {
                isclicked = isclicked + 1;
                
                await Navigation.PushPopupAsync(loadingPage);
                var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                {
                    Title = "Save",
                    Message = "Do you want to Save?",
                    OkText = "Yes",
                    CancelText = "No"
                });

                if (result == true)
                {
                    // Keeps the full local path so a failed save can restore it for the preview
                    // and a retry.
                    string pickedPath = photoPath;
                    int success = 0;
                    try
                    {
                        // With no photo, "Null" is stored; UpdateHelp's split of "Null" gives
                        // "Null", the same marker it sends for an empty path.
                        if (photoPath == "")
                        {
                            photoPath = "Null";
                        }
                        else if (actionName == "Gallery")
                        {                      
                            // Gallery files get a new name: a 14-digit local time stamp from the
                            // yyyyMMddHHmmss format followed by ".png".
                            var imagePath = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                            // Hands the local file and its upload name to the platform
                            // ISendPicture service; an exception here skips UpdateHelp and goes to
                            // the catch.
                            DependencyService.Get<ISendPicture>().sendhelpImageCamera(photoPath, imagePath);
                            // photoPath now holds only the name, so the last-segment split in
                            // UpdateHelp yields the same name that was uploaded.
                            photoPath = imagePath;
                        }
                        else
                        {
                            DependencyService.Get<ISendPicture>().sendhelpImageCamera(photoPath, cameraimageName);
                            photoPath = cameraimageName;                        
                        }
                        // UpdateHelp handles its own errors and returns 0 for them, so success
                        // stays 0 on any failure.
                        success = await UpdateHelp();
                    }
                    catch (Exception)
                    {
                        // The photo upload failed, for example with the network down.
                        await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                    }
                    // The popup is closed before the alert, so the later PopupStack check finds
                    // nothing left to remove on this path.
                    if(success > 0)
                    {
                        isclicked = 0;
                        await Navigation.RemovePopupPageAsync(loadingPage);
                        await DisplayAlert("Help Request Sent", "Thank you for updating status.Take care.", "OK");
                        NavigationPage navigationPage = new NavigationPage(new MapView());
                        App.Current.MainPage = navigationPage;
                    }
                    else
                    {
                        // Restores the local path; the upload name set above would not load in the
                        // zoom view.
                        photoPath = pickedPath;
                        isclicked = 0;
                    }                   
                }
                else
                {
                    isclicked = 0;
                }
            }
            // Closes the popup on the paths that pushed it and have not yet closed it.
            if (PopupNavigation.Instance.PopupStack.Contains(loadingPage))
            {
                await Navigation.RemovePopupPageAsync(loadingPage);
            }
        }

        private void HelpSaveView_Appearing(object sender, EventArgs e)
        {
            isclicked = 0;
        }
        private void TapImagezoom_Tapped(object sender, EventArgs e)
        {
            if (isclicked == 0)
            {
                isclicked = isclicked + 1;
                // The modal is pushed with isclicked at 1, which keeps save and further zooms
                // blocked until Appearing clears it.
                Navigation.PushModalAsync(new ImageView(photoPath));

            }
        }

        private async void TapImageasset_Tapped(object sender, EventArgs e)
        {

            try
            {
                // Without camera permission the tap only requests it and ends; the user must tap
                // again to pick an image.
                var permission = DependencyService.Get<IPermissions>();
                if (!permission.GetCameraPermission())
                {
                    await permission.SetCameraPermissionAsync();
                }
                else
                {
                    // Cancel or a dismissed sheet gives a value matching neither branch, so
                    // nothing changes.
                    string action = await DisplayActionSheet("Select Image From", "Cancel", null, "Gallery", "Camera");
                    if (action == "Gallery")
                    {
                        actionName = "Gallery";
                        await CrossMedia.Current.Initialize();
                        var file = await CrossMedia.Current.PickPhotoAsync();
                        // A cancelled picker returns null, leaving any previous photo in place.
                        if (file == null)
                            return;
                        photoPath = file.Path;
                        // The stream factory reads the whole file, resizes it to 300 by 300 for
                        // the preview, and disposes the media file once read.
                        imgrc.Source = ImageSource.FromStream(() =>
                        {
                            using var fileStream = file.GetStream();
                            var stream = new MemoryStream(ImageResizer.ResizeImage(ReadFully(fileStream), 300, 300));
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
                            // Stops with an alert on devices that have no camera or cannot take
                            // photos.
                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await DisplayAlert("No Camera", "No camera available.", "OK");
                                return;
                            }
                            // The photo is stored under the named directory with a time-stamped
                            // ".png" name.
                            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                            {
                                Directory = "MServiceTicketing",
                                Name = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"
                            });

                            if (file == null)
                                return;
                            photoPath = file.Path;
                            // Only the file name is kept for the upload. The full path stays in
                            // photoPath for the preview and the zoom view.
                            cameraimageName = photoPath.Split('/').Last();
                            // The source is cleared, then set from the file, and finally replaced
                            // by the resized stream, which is what the preview ends up showing.
                            imgrc.Source = null;
                            imgrc.Source = ImageSource.FromFile(photoPath);
                            imgrc.Source = ImageSource.FromStream(() =>
                            {
                                using var fileStream = file.GetStream();
                                var stream = new MemoryStream(ImageResizer.ResizeImage(ReadFully(fileStream), 300, 300));
                                file.Dispose();
                                return stream;
                            });


                        }
                        catch (Exception)
                        {
                            await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                            return;
                        }

                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
            }
        }

        /// <summary>
        /// Copies a stream into a byte array in 16 KB chunks until Read returns 0; a 40 KB stream
        /// is read as 16, 16 and 8 KB, then 0.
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
        /// Posts location, head count, user id and image name to ChangeHelpDetails. Returns the
        /// service's reply (1 when the request was updated), 0 on an error status, and 0 after
        /// showing an alert if anything throws, including the 10 second timeout.
        /// </summary>
        public async Task<int> UpdateHelp()
        {
            // The name sent is the last segment after '/': "a/b/c.png" gives "c.png", and a bare
            // name such as an upload name comes back unchanged.
            string photoName = "";
            if (photoPath == "")
            {
                photoName = "Null";
            }
            else
            {
                photoName = photoPath.Split('/').Last();
            }
            // An empty head count is written back to the text box as "1" and sent as that value.
            if(txtname.Text == "")
            {
                txtname.Text = "1";
            }
            Update update = new Update();
            update.lat = currentLat;
            update.lon = currentLong;
            update.userId = helpId.ToString();
            update.members = txtname.Text;
            update.imagepath = photoName;
            using HttpClient hc = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            string url = srf.ServiceURL + "ChangeHelpDetails";
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(update), Encoding.UTF8, "application/json");
                using HttpResponseMessage response = await hc.PostAsync(url, content);
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent readresult = response.Content)
                    {
                        // The body must be a plain integer; any other text throws, which the catch
                        // turns into an alert and 0.
                        var results = Convert.ToInt32(await readresult.ReadAsStringAsync());
                        return results;
                    }
                }
                // An error status returns 0 without an alert, so the save handler just restores
                // the path and shows nothing.
                return 0;
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                return 0;
            }
        }
        /// <summary>
        /// Returning true consumes the back press; like cancel, it replaces the main page with a
        /// new map root.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            NavigationPage navigationPage = new NavigationPage(new MapView());
            App.Current.MainPage = navigationPage;
            return true;
        }
    }
}
