/*
 * Two string payloads: Update sends coordinates, imagepath and members for a userId, and
 * UpdateUser sends only coordinates and a userId.
 */
namespace ReliefCenetersApp.Model
{
    public class Update
    {
        public string lat { get; set; }
        public string lon { get; set; }
        public string imagepath { get; set; }
        public string members { get; set; }
        public string userId { get; set; }
    }

    public class UpdateUser
    {
        public string lat { get; set; }
        public string lon { get; set; }
        public string userId { get; set; }
    }
}
