/*
 * Uploads a photo from a local file path to an FTP server, into one of three folders chosen by
 * which public method is called. Each upload method picks a remote file name, builds the FTP URL
 * from a folder prefix, reads the whole file with ReadFully, resizes it through ImageResizer and
 * writes the result to the request stream. The three methods differ only in the folder prefix;
 * they share the credential fields. The assembly attribute lets Xamarin.Forms DependencyService
 * resolve ISendPicture to this class.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using ReliefCenetersApp.Droid;
using ReliefCenetersApp.Interface;
using Xamarin.Forms;

[assembly: Dependency(typeof(SendPicture))]
namespace ReliefCenetersApp.Droid
{
    public class SendPicture: ISendPicture
    {
        public void sendImageCamera(string picture,string name)
        {
            string filename = "";

            // An empty name keeps the local file's name: "/storage/DCIM/a.jpg" splits to its last
            // segment "a.jpg", and a path with no slash is used whole.
            if (name == "")
            {
                 filename = picture.Split('/').Last();
            }
            else
            {
                filename = name;
            }
           
            string path = centerpath + filename;
            // WebRequest.Create picks its implementation from the URL scheme, so this cast holds
            // only while the prefix starts with ftp.
            var request = (FtpWebRequest)WebRequest.Create(path);
            request.Credentials = new NetworkCredential(username, password);


            request.KeepAlive = true;
            request.UseBinary = true;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            using var fileStream = File.OpenRead(picture);
            byte[] imagedata = ReadFully(fileStream);
            // The upload sends the resized bytes, not the original file, with 300 by 300 passed as
            // the target size.
            byte[] resizeImageArray = ImageResizer.ResizeImage(imagedata, 300.0f, 300.0f);
            fileStream.Close();

            using var requestStream = request.GetRequestStream();

            requestStream.Write(resizeImageArray, 0, resizeImageArray.Length);
            requestStream.Close();
            requestStream.Flush();

        }

        public void sendhelpImageCamera(string picture,string name)
        {
            string filename = "";

            if (name == "")
            {
                filename = picture.Split('/').Last();
            }
            else
            {
                filename = name;
            }

            string path = helppath + filename;
            var request = (FtpWebRequest)WebRequest.Create(path);
            request.Credentials = new NetworkCredential(username, password);


            request.KeepAlive = true;
            request.UseBinary = true;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            using var fileStream = File.OpenRead(picture);
            byte[] imagedata = ReadFully(fileStream);
            byte[] resizeImageArray = ImageResizer.ResizeImage(imagedata, 300.0f, 300.0f);
            fileStream.Close();

            using var requestStream = request.GetRequestStream();

            requestStream.Write(resizeImageArray, 0, resizeImageArray.Length);
            requestStream.Close();
            requestStream.Flush();

        }

        public void sendsafeImageCamera(string picture,string name)
        {
            string filename = "";

            if (name == "")
            {
                filename = picture.Split('/').Last();
            }
            else
            {
                filename = name;
            }

            string path = safepath + filename;
            var request = (FtpWebRequest)WebRequest.Create(path);
            request.Credentials = new NetworkCredential(username, password);


            request.KeepAlive = true;
            request.UseBinary = true;
            request.Method = WebRequestMethods.Ftp.UploadFile;
            using var fileStream = File.OpenRead(picture);
            byte[] imagedata = ReadFully(fileStream);
            byte[] resizeImageArray = ImageResizer.ResizeImage(imagedata, 300.0f, 300.0f);
            fileStream.Close();

            using var requestStream = request.GetRequestStream();

            requestStream.Write(resizeImageArray, 0, resizeImageArray.Length);
            requestStream.Close();
            requestStream.Flush();

        }

        /// <summary>
        /// Read once from the environment, with a built-in URL when the variable is unset; the
        /// folder prefixes below are appended to it, so it must end with a slash.
        /// </summary>
        static string ftppath = Environment.GetEnvironmentVariable("RELIEF_FTP_URL") ?? "ftp://files.example/uploads.example/wwwroot/";
        string centerpath = ftppath + "center/";
        string helppath = ftppath + "help/";
        string safepath = ftppath + "safe/";

        string username = "<FTP_USERNAME>";
        string password = "<FTP_PASSWORD>";

        /// <summary>
        /// Copies a stream into a byte array 16 KiB at a time until Read returns 0, so an empty
        /// stream yields an empty array; it reads from the current position and leaves the input
        /// open.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
