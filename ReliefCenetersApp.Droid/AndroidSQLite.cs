/*
 * Gives shared code a sqlite-net connection to the app's database file in the Documents folder;
 * each call opens a new connection to that same file.
 */
using System;
using System.IO;
using Android.Graphics;
using Android.OS;
using ReliefCenetersApp.Interface;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(ReliefCenetersApp.Droid.AndroidSQLite))]
namespace ReliefCenetersApp.Droid
{
    public class AndroidSQLite : Java.Lang.Object, ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            string sqliteFilename = "reliefcenters.db";

            // Documents folder
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);

            string path = System.IO.Path.Combine(documentsPath, sqliteFilename);

           // The true argument makes sqlite-net store DateTime values as ticks.
           SQLiteConnection db = new SQLiteConnection(path, true);
            return db;
        }


        /// <summary>
        /// Copies in 256-byte chunks until Read returns 0, then closes both streams, so a caller
        /// can't reuse either stream afterwards.
        /// </summary>
        private void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            // write the required bytes  
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();

        }
    }
}
