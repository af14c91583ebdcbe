/*
 * JSON model whose explicit keys match its property names; stateId has the same name and type as
 * stateModel.stateId.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class districtModel
    {
        [JsonProperty("districtId")]
        public int districtId { get; set; }
        [JsonProperty("districtName")]
        public string districtName { get; set; }
        [JsonProperty("stateId")]
        public int stateId { get; set; }
    }
}
