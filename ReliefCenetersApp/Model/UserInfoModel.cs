/*
 * Serves as both a sqlite-net table row and a Newtonsoft JSON target, while UserInfoResult unwraps
 * the GetUserDetailsByUsernameResult key into one UserInfoModel.
 */
using SQLite;
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class UserInfoModel
    {
        /// <summary>
        /// m_userId is the table's primary key and is read from the JSON key UserId; properties
        /// without JsonProperty, such as deviceIMEI or RCID, bind by their own names.
        /// </summary>
        [PrimaryKey, JsonProperty("UserId")]
        public int m_userId { get; set; }

        [JsonProperty("userFirstName")]
        public string m_Name { get; set; }

        [JsonProperty("mobileNumber")]
        public string m_userMobileNumber { get; set; }

        public string deviceIMEI { get; set; }
        [JsonProperty("active")]
        public bool active { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public int RCAlert { get; set; }
        public int RCID { get; set; }
        public int loginStatus { get; set; }
    }

    public class UserInfoResult
    {
        public UserInfoResult()
        {
        }
        [JsonProperty("GetUserDetailsByUsernameResult")]
        public UserInfoModel userInfo { get; set; }
    }
}
