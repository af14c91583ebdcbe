/*
 * Shared deserialization target for service replies, with each property bound to a JSON key ending
 * in Result, so one instance can hold whichever result a reply carries. Keys missing from a reply
 * leave their property at its default, which is 0 for the ints and null for the string.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class ResponseModel
    {
        [JsonProperty("SaveUserDetailsResult")]
        public int SaveUserDetails { get; set; }
        [JsonProperty("SaveHelpDetailsResult")]
        public int SaveHelpDetails { get; set; }
        [JsonProperty("SaveSafeUserDetailsResult")]
        public int SaveSafeUserDetails { get; set; }
        [JsonProperty("SaveHelpDetails1Result")]
        public int SaveHelpDetails1 { get; set; }
        [JsonProperty("SaveSafeUserDetails1Result")]
        public int SaveSafeUserDetails1 { get; set; }
        [JsonProperty("UpdateHelpDetailsResult")]
        public int UpdateHelpDetails { get; set; }
        [JsonProperty("UpdateSafeUserDetailsResult")]
        public int UpdateSafeUserDetails { get; set; }
        /// <summary>
        /// Only string-valued result here; every other property is an int.
        /// </summary>
        [JsonProperty("GetBannerPathResult")]
        public string GetBannerPath { get; set; }
        [JsonProperty("SaveReliefCenterResult")]
        public int SaveReliefCenter { get; set; }
        [JsonProperty("SaveReliefCenter1Result")]
        public int SaveReliefCenter1 { get; set; }

    }
}
