/*
 * Displays one image full-page, setting the XAML image control's source from the constructor's
 * path string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ReliefCenetersApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageView : ContentPage
    {
        public ImageView(string imagepath)
        {
            InitializeComponent();
            imgasset.Source = imagepath;
        }
    }
}
