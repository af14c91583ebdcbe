/*
 * Shows a list of helpline entries fetched through a shared view model, and reloads it whenever
 * the page appears, when the user pulls to refresh, or when the refresh button is tapped. Each of
 * these three paths first checks that a remote host is reachable. It then asks the view model for
 * the list using the page's stored coordinates, shows an alert for result codes 2 or 3, and binds
 * the page to the view model. When the view model reports no records, the list is swapped for a
 * label and a refresh button. Tapping an entry that has a phone number starts a call, and the back
 * button replaces the app's root page with a map page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReliefCenetersApp.View;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using ReliefCenetersApp.ViewModel;
using ReliefCenetersApp.Model;
using Plugin.Geolocator;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelplineView : ContentPage
    {
        /// <summary>
        /// Obtained from HelpLineViewModel.getSharedInstance, which is handed the list view; each
        /// load path fetches it again before use.
        /// </summary>
        HelpLineViewModel helpLineViewModel;
        /// <summary>
        /// Result code of the last GetHelpLineList call: 2 shows the internet alert, 3 shows the
        /// try-again alert, and any other value shows no alert.
        /// </summary>
        private int connectionState;

        private int Isclicked;
       
        /// <summary>
        /// Passed as the coordinates to every GetHelpLineList call.
        /// </summary>
        double lat;
        double lon;
        public HelplineView()
        {
            InitializeComponent();
            this.Appearing += HelplineView_Appearing;
            custListView.Refreshing += CustListView_Refreshing;
        }
        private async void CustListView_Refreshing(object sender, EventArgs e)
        {
           
            // IsRemoteReachable takes its timeout in milliseconds, so this waits up to 10 seconds
            // on port 80 before falling to the else branch.
            if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", 80, 10000))
            {
                custListView.IsRefreshing = true;
                custListView.IsVisible = true;
                lblrecord.IsVisible = btnreshresh.IsVisible = false;
                helpLineViewModel = HelpLineViewModel.getSharedInstance(custListView);
                custListView.IsRefreshing = true;
                connectionState = await helpLineViewModel.GetHelpLineList(lat, lon);
                if (connectionState == 2)
                {
                    await DisplayAlert("Alert!", "Please Check Internet Connection and try again!!!", "OK");
                }
                else if (connectionState == 3)
                {
                    await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                }
                this.BindingContext = helpLineViewModel;
                // A value of "0" means the view model found no records, so the list is hidden and
                // the label and refresh button are shown to let the user retry.
                if (helpLineViewModel.IsReportnull == "0")
                {
                    custListView.IsVisible = false;
                    lblrecord.IsVisible = btnreshresh.IsVisible = true;

                }

            }
            else
            {
                await DisplayAlert("Alert!", "Please Check Internet Connection and try again!!!", "OK");

            }
            // Runs after both branches, so the pull-to-refresh spinner stops even when the host
            // was unreachable.
            custListView.IsRefreshing = false;
        }
        /// <summary>
        /// Appearing fires each time the page is shown, including on return from another page, so
        /// the list is reloaded every time.
        /// </summary>
        private async void HelplineView_Appearing(object sender, EventArgs e)
        {
            Isclicked = 0;
            if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", 80, 10000))
            {
                custListView.IsRefreshing = true;
                custListView.IsVisible = true;
                lblrecord.IsVisible = btnreshresh.IsVisible = false;
                helpLineViewModel = HelpLineViewModel.getSharedInstance(custListView);
                connectionState = await helpLineViewModel.GetHelpLineList(lat, lon);
                if (connectionState == 2)
                {
                    await DisplayAlert("Alert!", "Please Check Internet Connection and try again!!!", "OK");
                }
                else if (connectionState == 3)
                {
                    await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                }
                this.BindingContext = helpLineViewModel;
                if (helpLineViewModel.IsReportnull == "0")
                {
                    custListView.IsVisible = false;
                    lblrecord.IsVisible = btnreshresh.IsVisible = true;

                }

            }

            else
            {
                await DisplayAlert("Alert!", "Please Check Internet Connection and try again!!!", "OK");

            }
            custListView.IsRefreshing = false;

        }

        void HandleItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as helplineModel;

            // Clearing the selection below sets SelectedItem to null, which raises this handler
            // again; this return ends that second call.
            if (e.SelectedItem == null)
                return;
            if (item.phn != "" && item.phn != null)
            {
                // The tel: scheme hands the number to the device dialer.
                Device.OpenUri(new Uri(String.Format("tel:{0}", item.phn)));

            }
            // Clearing the selection lets the same row be tapped again, since ItemSelected does
            // not fire when an already selected item is chosen.
            ClearListSelections();

        }

        public void ClearListSelections()
        {
            custListView.SelectedItem = null;
        }

        /// <summary>
        /// Runs the same load as the Appearing handler, but makes the list visible before the
        /// reachability check and turns any exception into the try-again alert.
        /// </summary>
        private async void btnreshresh_Clicked(object sender, EventArgs e)
        {
            try
            {
                custListView.IsRefreshing = true;
                custListView.IsVisible = true;
                lblrecord.IsVisible = btnreshresh.IsVisible = false;
                if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", 80, 10000))
                {
                    helpLineViewModel = HelpLineViewModel.getSharedInstance(custListView);
                    connectionState = await helpLineViewModel.GetHelpLineList(lat, lon);
                    if (connectionState == 2)
                    {
                        await DisplayAlert("Alert!", "Please Check Internet Connection and try again!!!", "OK");
                    }
                    else if (connectionState == 3)
                    {
                        await DisplayAlert("Alert!", "This action could not be performed now.Please try again.", "OK");
                    }
                    this.BindingContext = helpLineViewModel;
                    if (helpLineViewModel.IsReportnull == "0")
                    {
                        custListView.IsVisible = false;
                        lblrecord.IsVisible = btnreshresh.IsVisible = true;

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
            }
            finally
            {
                // Placed in finally so the spinner stops whether the load succeeds, finds the host
                // unreachable, or throws.
                custListView.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the page is not popped; instead, the
        /// whole navigation stack is replaced by a new NavigationPage rooted at a map page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MapView map2 = new MapView();
            var nav = new NavigationPage(map2);
            Application.Current.MainPage = nav;
            return true;
        }

    }
}
