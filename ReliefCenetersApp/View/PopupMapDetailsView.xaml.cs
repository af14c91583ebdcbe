/*
 * Shows one centre's name, address and phone in a popup, and wires three tappable images to close
 * it, dial the centre, or open a Google Maps route. The constructor stores the model and the
 * caller's position strings in fields that the tap handlers read later.
 */
using System;
using System.Globalization;
using System.Linq;
using ReliefCenetersApp.Model;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupMapDetailsView : PopupPage
    {
        MapModel mapModel_ = new MapModel();
        string currentLat_ = "";
        string currentLong_ = "";

        public PopupMapDetailsView(MapModel mapModel, string currentLat, string currentlon)
        {
            InitializeComponent();
            currentLat_ = currentLat;
            currentLong_ = currentlon;
            mapModel_ = mapModel;
            lblname.Text = mapModel_.name;
            lbladdr.Text = mapModel_.addr;
            // Keeps only the text before the first space, so "0123 4567" becomes "0123". This also
            // changes the caller's model, and the call handler dials this shortened value. phn
            // must be non-null here.
            mapModel_.phn = mapModel_.phn.Split(' ').First();
            lblphn.Text = mapModel_.phn;

            TapGestureRecognizer TapImagecancel = new TapGestureRecognizer();
            TapImagecancel.Tapped += TapImagecancel_Tapped;
            imgbtncancel.GestureRecognizers.Add(TapImagecancel);

            TapGestureRecognizer TapImagecall = new TapGestureRecognizer();
            TapImagecall.Tapped += TapImagecall_Tapped;
            imgbtncall.GestureRecognizers.Add(TapImagecall);

            TapGestureRecognizer TapImageroute = new TapGestureRecognizer();
            TapImageroute.Tapped += TapImageroute_Tapped;
            imgbtnroute.GestureRecognizers.Add(TapImageroute);
        }

        private void TapImageroute_Tapped(object sender, EventArgs e)
        {
            // A route opens only when both coordinates are non-zero, so a centre lying exactly on
            // the equator or the prime meridian gets no route.
            if (mapModel_.lat != 0 && mapModel_.lon != 0)
            {
                // The current position goes in as the strings the caller passed. The centre's
                // doubles are formatted with the invariant culture.
                Device.OpenUri(new System.Uri(String.Format(CultureInfo.InvariantCulture, "http://maps.google.com/maps?saddr={0},{1}&daddr={2},{3}", currentLat_, currentLong_, mapModel_.lat, mapModel_.lon)));
            }
        }
        private void TapImagecall_Tapped(object sender, EventArgs e)
        {
            // The number is placed into the tel: URI as it is, without escaping.
            Device.OpenUri(new System.Uri(String.Format("tel:{0}", mapModel_.phn)));
        }

        private async void TapImagecancel_Tapped(object sender, EventArgs e)
        {
            await Navigation.RemovePopupPageAsync(this);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button leaves
            // the popup open.
            return true;
        }
        public void LaunchMapApp()
        {
            // Uses the centre's own coordinates as the start address and formats them with the
            // current culture.
            Device.OpenUri(new System.Uri(String.Format("http://maps.google.com/maps?saddr={0},{1}", mapModel_.lat, mapModel_.lon)));
        }
    }
}
