using ReliefCenetersApp.Model;
using ReliefCenetersApp.View;
using Xamarin.Forms;

namespace ReliefCenetersApp
{
    public class App : Application
    {
        /// <summary>
        /// A stored logged-in user goes straight to the map; anyone else registers first.
        /// </summary>
        public App()
        {
            UserInfoModel user = DBManager.getSharedInstance().GetUserInfoModel();
            if (user == null)
            {
                MainPage = new Login();
            }
            else
            {
                Login.userObj = user;
                MainPage = new NavigationPage(new MapView());
            }
        }
    }
}
