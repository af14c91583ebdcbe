/*
 * JSON model holding an int stateId and a stateName, with keys named explicitly.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class stateModel
    {
        [JsonProperty("stateId")]
        public int stateId { get; set; }
        [JsonProperty("stateName")]
        public string stateName { get; set; }
    }
}
