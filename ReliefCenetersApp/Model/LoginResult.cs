/*
 * JSON response model in which Newtonsoft maps the key UpdateUserDetailsResult onto the
 * differently named CheckLoginResult.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class LoginResult
    {
        public LoginResult()
        {
        }
        [JsonProperty("UpdateUserDetailsResult")]
        public int CheckLoginResult { get; set; }
        [JsonProperty("InsertUserDetailsLogResult")]
        public int InsertUserDetailsLogResult { get; set; }
    }
}
