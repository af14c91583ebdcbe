/*
 * Contract with three void methods, each taking a picture string and a name string.
 */
namespace ReliefCenetersApp.Interface
{
    public interface ISendPicture
    {
        void sendImageCamera(string picture, string name);
        void sendhelpImageCamera( string picture, string name);
        void sendsafeImageCamera(string picture, string name);
    }
}
