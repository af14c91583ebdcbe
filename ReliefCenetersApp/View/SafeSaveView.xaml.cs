/*
 * Lets the user mark a saved id as safe by sending the coordinates given to the constructor, a
 * members count from an entry and an optional photo to a web service. Tapping the image-picker
 * icon fills photoPath and actionName from the gallery or the camera and shows a resized preview.
 * Tapping save asks for confirmation, hands the picture to ISendPicture under a bare file name,
 * then calls Updatesafe to post the JSON. A positive reply sends the app back to a fresh map page.
 * The isclicked flag is shared by the save and zoom taps, so only one of them runs until Appearing
 * resets it.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Maps;
using System.Collections.Generic;
using ReliefCenetersApp.Model;
using System.Net.Http;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SafeSaveView : ContentPage
    {

        Geocoder geoCoder;/*To get address based on lat long*/
        /// <summary>
        /// Supplies the base address that Updatesafe joins with "ChangeSafeDetails".
        /// </summary>
        private ServiceRefrenceString srf = new ServiceRefrenceString();
        /// <summary>
        /// The last path segment of the camera photo, kept so that save can send the picture under
        /// the camera's own file name.
        /// </summary>
        string cameraimageName = "";
        /// <summary>
        /// Full path of the picked photo until save swaps it for a bare file name. Save puts the
        /// path back if the update did not succeed.
        /// </summary>
        string photoPath = "";
        string currentLat = "";
        string currentLong = "";
        int status;
        int statusIndex;
        /// <summary>
        /// Tap guard. Save and zoom set it to 1 and skip their work while it is nonzero. Save
        /// clears it again when it finishes, and Appearing clears it too.
        /// </summary>
        int isclicked = 0;
        List<string> statusIdCollection = new List<string>();/* List to store status id*/
        string actionName = "";/* To get action name(gallery or camera)*/
        /// <summary>
        /// Sent to the service as userId.
        /// </summary>
        int safeId;

        public SafeSaveView(string currlat, string currlon, int SavedId)
        {
            InitializeComponent();
            safeId = SavedId;
            currentLat = currlat;
            currentLong = currlon;

            // Each of the four images gets its own tap recognizer, because the images act as
            // buttons.
            var Safetapasset = new TapGestureRecognizer();
            Safetapasset.Tapped += TapImageasset_Tapped;
            imgclick.GestureRecognizers.Add(Safetapasset);

            var TapSafezoom = new TapGestureRecognizer();
            TapSafezoom.Tapped += TapImagezoom_Tapped;
            imgrc.GestureRecognizers.Add(TapSafezoom);

            var TapSafeSave = new TapGestureRecognizer();
            TapSafeSave.Tapped += TapImageSave_Tapped;
            imgbtnsave.GestureRecognizers.Add(TapSafeSave);

            var TapSafecancel = new TapGestureRecognizer();
            TapSafecancel.Tapped += TapImagecancel_Tapped;
            imgbtncancel.GestureRecognizers.Add(TapSafecancel);

            Appearing += SafeSaveView_Appearing;
        }

        /// <summary>
        /// Replaces the whole navigation stack with a new map page instead of popping, so this page
        /// is not kept.
        /// </summary>
        void TapImagecancel_Tapped(object sender, EventArgs e)
        {
            NavigationPage p = new NavigationPage(new MapView());
            Xamarin.Forms.Application.Current.MainPage = p;
        }

        async void TapImageSave_Tapped(object sender, EventArgs e)
        {
            // A new popup is made on every tap. If the guard blocks the tap, this instance is
            // never pushed, and the check at the end finds nothing to remove.
            LoadingPopupPage loadingPage = new LoadingPopupPage();
            if (isclicked == 0)
            {
                isclicked = isclicked + 1;
                await Navigation.PushPopupAsync(loadingPage, true);
                var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig() { Title = "Save", Message = "Do you want to Save?", OkText = "Yes", CancelText = "No" });
                if (result)
                {
                    string pickedPath = photoPath;
                    int saved = 0;
                    try
                    {
                        // With no photo, "Null" is stored. Updatesafe then sends "Null" as the
                        // image name, since splitting "Null" on '/' leaves it unchanged.
                        if (photoPath == "")
                        {
                            photoPath = "Null";
                        }
                        else
                        {
                            if (actionName == "Gallery")
                            {
                                // A gallery file gets a new name made of a 14-digit timestamp plus
                                // ".png", because its own path is not reused as a name.
                                string RandomGalleryName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png";
                                DependencyService.Get<Interface.ISendPicture>().sendsafeImageCamera(photoPath, RandomGalleryName);
                                photoPath = RandomGalleryName;
                            }
                            else
                            {
                             // A camera photo keeps its name. For example, a path ending in
                             // "/MServiceTicketing/X.png" is sent as "X.png".
                             DependencyService.Get<Interface.ISendPicture>().sendsafeImageCamera(photoPath, cameraimageName);
                                photoPath = cameraimageName;
                            }
                        }
                        // Runs only after the picture hand-off has finished. If the hand-off
                        // throws, saved stays 0 and no update is posted.
                        saved = await Updatesafe();
                    }
                    catch (Exception)
                    {
                        // The photo upload failed, for example with the network down.
                        await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                    }
                    // Any value above 0 counts as saved. Updatesafe gives the service's reply, which
                    // is 0 when nothing was updated, and 0 after its error alert.
                    if(saved>0)
                    {
                        isclicked = 0;
                        // On success the popup is closed here, so the check at the end of the
                        // method finds nothing left to remove.
                        await Navigation.RemovePopupPageAsync(loadingPage, true);
                        await DisplayAlert("Marked Safe", "Thank you for updating status.Take care.", "OK");
                        NavigationPage p = new NavigationPage(new MapView());
                        Xamarin.Forms.Application.Current.MainPage = p;
                    }
                    else
                    {
                        // The path of the photo is kept for the next try.
                        photoPath = pickedPath;
                        isclicked = 0;
                    }
                }
                else
                {
                    isclicked = 0;
                }
            }
            // The loading popup is closed on the paths that pushed it and have not yet closed it.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loadingPage))
            {
                await Navigation.RemovePopupPageAsync(loadingPage, true);
            }
        }

        /// <summary>
        /// Clears the tap guard whenever the page shows again, for example after the zoom preview
        /// set it.
        /// </summary>
        void SafeSaveView_Appearing(object sender, System.EventArgs e)
        {
            isclicked = 0;
        }

        void TapImagezoom_Tapped(object sender, EventArgs e)
        {
            if (isclicked == 0)
            {
                // Saves are also blocked while the guard is set, until Appearing clears it.
                isclicked = isclicked + 1;
                // The preview gets the current path. Before a picture is picked this is an empty
                // string.
                Navigation.PushModalAsync(new ImageView(photoPath));
            }
        }

        async void TapImageasset_Tapped(object sender, EventArgs e)
        {
            try
            {
                // If permission is missing, it is only requested and the method returns, so the
                // user has to tap again to pick.
                if (!DependencyService.Get<Interface.IPermissions>().GetCameraPermission())
                {
                    await DependencyService.Get<Interface.IPermissions>().SetCameraPermissionAsync();
                    return;
                }
                // Cancel or a dismissed sheet matches neither choice, so nothing changes.
                var action = await DisplayActionSheet("Select Image From", "Cancel", null, "Gallery", "Camera");
                if (action == "Gallery")
                {
                    // This is set before picking, so it names the last chosen source even when the
                    // pick returns no file.
                    actionName = "Gallery";
                    await CrossMedia.Current.Initialize();
                    var file = await CrossMedia.Current.PickPhotoAsync();
                    if (file == null)
                        return;
                    photoPath = file.Path;
                    imgrc.Source = ImageSource.FromStream(() =>
                    {
                        /* App will crash if image size is more than the screen size*/
                        using var fileStream = file.GetStream();
                        // The preview is built from the picture scaled to 300 by 300, not from the
                        // full-size file.
                        byte[] newimagesrc = ImageResizer.ResizeImage(ReadFully(fileStream), 300f, 300f);
                        var stream = new MemoryStream(newimagesrc);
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
                        // The file name is the same 14-digit timestamp plus ".png" pattern used
                        // for gallery uploads.
                        var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                        {
                            Directory = "MServiceTicketing",
                            Name = DateTime.Now.ToString("yyyyMMddHHmmss") + ".png"
                        });
                        if (file == null)
                            return;

                        photoPath = file.Path;
                        // The camera path is split on '/' to keep only the file name for the later
                        // upload.
                        cameraimageName = photoPath.Split('/').Last();
                        imgrc.Source = null;
                        imgrc.Source = ImageSource.FromFile(photoPath);
                        // This stream source is the last one set, so the preview shows the resized
                        // picture.
                        imgrc.Source = ImageSource.FromStream(() =>
                        {
                            /* App will crash if image size is more than the screen size*/
                            using var fileStream = file.GetStream();
                            byte[] newimagesrc = ImageResizer.ResizeImage(ReadFully(fileStream), 300f, 300f);
                            var stream = new MemoryStream(newimagesrc);
                            file.Dispose();
                            return stream;
                        });
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
            }
        }

        /// <summary>
        /// Copies a stream of any length in 16 KB chunks until Read returns 0. For example, 40,000
        /// bytes are read as 16,384, then 16,384, then 7,232. A read that returns fewer bytes than
        /// asked is still written in full.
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
        /// Posts the safe details and gives back the service's reply as an int. A non-success
        /// status gives 0 with no alert. A network error, a timeout or a reply that is not a number
        /// shows an alert and gives 0.
        /// </summary>
        public async System.Threading.Tasks.Task<int> Updatesafe()
        {
          
            int result = 0;
            string photoName = "";

            if (photoPath == "")
            {
                photoName = "Null";
            }
            else
            {
                // Save has usually swapped photoPath for a bare name already, so splitting on '/'
                // leaves that name as it is.
                photoName = photoPath.Split('/').Last();
            }

            // An empty members field is written back as "1" on screen before it is sent, so the
            // count defaults to one person.
            if(txtname.Text=="")
            {
                txtname.Text = "1";
            }

            Update update = new Update();

            update.lat = currentLat;
            update.lon = currentLong;
            update.userId = safeId.ToString();
            update.members = txtname.Text;
            update.imagepath = photoName;

            using HttpClient client = new HttpClient();
            // A timeout after 10 seconds throws and is handled by the catch below.
            client.Timeout = TimeSpan.FromSeconds(10);
            var serviceURL = srf.ServiceURL + "ChangeSafeDetails";
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(update), System.Text.Encoding.UTF8, "application/json");
                // Network errors reach the catch below.
                using HttpResponseMessage response = await client.PostAsync(serviceURL, content);
                if (response.IsSuccessStatusCode)
                {
                    using (HttpContent responseContent = response.Content)
                    {
                        // The body must be a plain integer. Anything else makes Convert throw,
                        // which the catch handles.
                        result = Convert.ToInt32(await responseContent.ReadAsStringAsync());
                    }
                }
                return result;
            }

            catch (Exception)
            {
                 await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                result = 0;
                
            }
            return result;
            
        }

        /// <summary>
        /// Returning true stops the default back action. The stack is instead replaced with a new
        /// map page, the same way cancel does it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            NavigationPage p = new NavigationPage(new MapView());
            Xamarin.Forms.Application.Current.MainPage = p;
            return true;
        }
    }
}
