/*
 * JSON model pairing a district string with a phn string, both keyed explicitly.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class helplineModel
    {
        [JsonProperty("district")]
        public string district { get; set; }
        [JsonProperty("phn")]
        public string phn { get; set; }
    }
}
