/*
 * Loading overlay popup that dims the screen behind a white activity indicator and blocks the back
 * button; one constructor also shows a text label.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopupPage : PopupPage
    {
        public LoadingPopupPage()
        {
            InitializeComponent();
            this.BackgroundColor = Color.FromHex("#80000000");
            act1.Color = Color.White;
        }

        /// <summary>
        /// The flag's value is never read: calling this overload at all makes the label visible.
        /// </summary>
        public LoadingPopupPage(bool location)
        {
            InitializeComponent();
            this.BackgroundColor = Color.FromHex("#80000000");
            act1.Color = Color.White;
            lbltext.IsVisible = true;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so back cannot dismiss the popup.
            return true;
        }
    }
}
