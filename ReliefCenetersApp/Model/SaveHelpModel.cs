/*
 * Flat payload classes whose every value is a string, coordinates and timestamps included, so
 * numbers and times must be converted to text before assignment. Neither class has a JsonProperty
 * attribute, so Newtonsoft serialization keys each field by its exact property name, including
 * spellings such as rcContactPerson_Secound and relifCenterEmail_Id. Renaming a property changes
 * the key it is sent under.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    /// <summary>
    /// Has the same six fields as SaveUserModel, plus userId, reliefcenterId and createdBy.
    /// </summary>
    public class SaveHelpModel
    {
        public string userId { get; set; }
        public string name { get; set; }
        public string IMEIno { get; set; }
        public string mobile { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public string timestamp { get; set; }
        public string reliefcenterId { get; set; }
        public string createdBy { get; set; }
    }

    public class SaveReliefCenterModel
    {
        public string reliefCenter_Name { get; set; }
        public string rcContactPerson_First { get; set; }
        public string rcContactPersonFirstPhone_No { get; set; }
        public string rcContactPerson_Secound { get; set; }
        public string rcContactPersonSecoundPhone_No { get; set; }
        public string rcContactPerson_Third { get; set; }
        public string rcContactPersonThirdPhone_No { get; set; }
        public string reliefCenter_Address { get; set; }
        public string reliefCenterUser_Name { get; set; }
        public string reliefCenterUserMobile_No { get; set; }
        /// <summary>
        /// This coordinate pair is separate from reliefCenter_Lat and reliefCenter_Lon below, and
        /// each pair is its own key.
        /// </summary>
        public string reliefCenterUser_Lat { get; set; }
        public string reliefCenterUser_Lon { get; set; }
        public string reliefCenterUserIMEI_no { get; set; }
        public string reliefCenterUserTime_Stamp { get; set; }
        public string reliefCenterImage_Path { get; set; }
        public string state_Id { get; set; }
        public string state_Name { get; set; }
        public string district_Id { get; set; }
        public string district_Name { get; set; }
        public string reliefCenter_Capacity { get; set; }
        public string relifCenterEmail_Id { get; set; }
        public string reliefCenter_Lat { get; set; }
        public string reliefCenter_Lon { get; set; }
        public string userId { get; set; }
    }
}
