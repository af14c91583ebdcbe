/*
 * Fetches help-line entries near a latitude and longitude from a web service and shows them in a
 * Xamarin.Forms ListView, with bindable status strings for the page. Callers get the single shared
 * instance from getSharedInstance, which also swaps in a new non-null ListView. GetHelpLineList
 * then checks reachability, queries the service and deserializes the JSON into helplineModel
 * items. It sets IsReportnull, fills the ListView, raises ListUpdated and returns a status code: 1
 * when it finishes, 2 when the host is unreachable, 3 when the request or parsing throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Connectivity;
using ReliefCenetersApp.Model;
using ReliefCenetersApp.View;
using Xamarin.Forms;

namespace ReliefCenetersApp.ViewModel
{
    public class HelpLineViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the base ServiceURL that the GetHelpLineList query is appended to.
        /// </summary>
        ServiceRefrenceString srf = new ServiceRefrenceString();
        
        private bool isBusy;
       
        private string isLabel;
        private string isDefectnull;
        private string isTasknull;
        private string isReportnull;
        ActivityIndicator actInd1;
        private ListView custListView;
        private Label lblttl;

        /// <summary>
        /// Private, so instances come only through getSharedInstance.
        /// </summary>
        private HelpLineViewModel(ListView custListView)
        {
            this.custListView = custListView;
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                // Notifies only on an actual change, so a repeated assignment does not refresh
                // bindings; the other setters follow the same pattern.
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }


        public string IsLabel
        {
            get
            {
                return isLabel;
            }
            set
            {
                if (isLabel != value)
                {
                    isLabel = value;
                    OnPropertyChanged("IsLabel");
                }
            }
        }


        public string IsDefectnull
        {
            get
            {
                return isDefectnull;
            }
            set
            {
                if (isDefectnull != value)
                {
                    isDefectnull = value;
                    OnPropertyChanged("IsDefectnull");
                }
            }
        }

        public string IsTasknull
        {
            get
            {
                return isTasknull;
            }
            set
            {
                if (isTasknull != value)
                {
                    isTasknull = value;
                    OnPropertyChanged("IsTasknull");
                }
            }
        }

        public string IsReportnull
        {
            get
            {
                return isReportnull;
            }
            set
            {
                if (isReportnull != value)
                {
                    isReportnull = value;
                    OnPropertyChanged("IsReportnull");
                }
            }
        }

        public delegate void ListUpdateEventHandler(object o, EventArgs e);
        public event ListUpdateEventHandler ListUpdated;
      /// <summary>
      /// Raises ListUpdated with this view model as sender, and does nothing when no handler is
      /// attached.
      /// </summary>
      public void OnListUpdated(EventArgs e)
        {
            if (ListUpdated != null)
                ListUpdated(this, e);
        }

        public async Task<Int32> GetHelpLineList(Double lat,Double lon)
        {
            // Allows the check up to 10 seconds; if it fails, no request is sent and 2 is
            // returned.
            if (await CrossConnectivity.Current.IsRemoteReachable("google.co.in", port: 80, msTimeout: 10000))
            {


                // Invariant culture keeps the decimal separator a dot, so 12.5 is sent as "12.5"
                // even under a locale that would write "12,5".
                String url = srf.ServiceURL+ "GetHelpLineList?lat=" + lat.ToString(CultureInfo.InvariantCulture) + "&lon=" + lon.ToString(CultureInfo.InvariantCulture) + "&userId="+Login.userObj.m_userId;
                try
                {

                    // Caps the buffered response at 256000 bytes; a larger body throws and ends in
                    // the catch that returns 3.
                    using var httpClient = new HttpClient { MaxResponseContentBufferSize = 256000 };
                    using var content = await httpClient.GetAsync(url);
                    var result = JsonConvert.DeserializeObject<List<helplineModel>>(await content.Content.ReadAsStringAsync());
                    if (custListView != null)
                    {
                        // A null result, for example a JSON body of null, leaves IsReportnull
                        // unchanged but is still assigned as ItemsSource.
                        if (result != null)
                        {
                            if (result.Count() == 0)
                            {
                                // "0" marks an empty list and "" a non-empty one, for the page's
                                // bindings.
                                IsReportnull = "0";
                            }
                            else
                            {
                                IsReportnull = "";
                            }
                        }

                        custListView.ItemsSource = result;
                        OnListUpdated(new EventArgs());
                    }
                    else
                    {
                        // With no ListView the result is dropped and flagged "0", yet 1 is still
                        // returned.
                        IsReportnull = "0";
                    }
                    return 1;
                }
                catch (OperationCanceledException)
                {
                    // Cancellations and timeouts get the same code 3 as every other failure.
                    return 3;
                }
                catch (Exception)
                {
                    return 3;
                }
            }
            else
            {
                return 2;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private static HelpLineViewModel objVM;

        /// <summary>
        /// The first call creates the instance; later calls reuse it, and a null argument keeps the
        /// previously stored ListView.
        /// </summary>
        public static HelpLineViewModel getSharedInstance(ListView custListView)
        {
            if (objVM == null)
            {
                objVM = new HelpLineViewModel(custListView);
            }
            if (custListView != null)
            {
                objVM.custListView = custListView;
            }

            return objVM;
        }

        public void SetActivityIndicator(ActivityIndicator _actInd1)
        {
            this.actInd1 = _actInd1;

        }

    }
}
