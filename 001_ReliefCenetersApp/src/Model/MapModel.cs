namespace ReliefCenetersApp.Model
{
    /// <summary>
    /// One relief centre as shown in the details popup. lat and lon both zero count as having no
    /// location, so no route is offered.
    /// </summary>
    public class MapModel
    {
        public string id { get; set; }
        public bool isSelected { get; set; }
        public bool isSelectedItem { get; set; }
        public bool isSelectedItemstart { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        public string name { get; set; }
        public string addr { get; set; }
        public string phn { get; set; }
        public string duration { get; set; }
        public string distance { get; set; }
        public string full_address { get; set; }
    }
}
