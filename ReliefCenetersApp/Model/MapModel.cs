/*
 * Holds relief-centre records and map places. In MapModel, lat, lon, name, addr and phn carry
 * explicit Newtonsoft JSON names, and the remaining properties are set or read elsewhere. Place
 * pairs a named location's text, position and icon with the Xamarin.Forms.Maps pin that shows it.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms.Maps;

namespace ReliefCenetersApp.Model
{
    public class MapModel
    {
        public string id { get; set; }
        public bool isSelected { get; set; }
        public bool isSelectedItem { get; set; }
        public bool isSelectedItemstart { get; set; }
        /// <summary>
        /// The attribute binds this property to the JSON key "lat", so renaming the property does
        /// not change deserialization.
        /// </summary>
        [JsonProperty("lat")]
        public double lat { get; set; }
        [JsonProperty("lon")]
        public double lon { get; set; }
        [JsonProperty("name")]
        public string name { get; set; }
        [JsonProperty("addr")]
        public string addr { get; set; }
        [JsonProperty("phn")]
        public string phn { get; set; }
        public string duration { get; set; }
        public string distance { get; set; }
        public string full_address { get; set; }
    }

    public class Place
    {
        public string Name { get; set; }
        public string Vicinity { get; set; }
        public Position Location { get; set; }
        public Uri Icon { get; set; }
        public string PinCode { get; set; }

        /// <summary>
        /// Holds the map pin drawn for this place, so the place and its marker can be found from
        /// each other.
        /// </summary>
        public Pin marker { get; set; }
    }
}
