/*
 * String-only payload of six fields, whose names SaveHelpModel repeats before adding three more.
 */
using Newtonsoft.Json;

namespace ReliefCenetersApp.Model
{
    public class SaveUserModel
    {
        public string name { get; set; }
        public string IMEIno { get; set; }
        public string mobile { get; set; }
        public string lat { get; set; }
        public string lon { get; set; }
        public string timestamp { get; set; }
    }
}
