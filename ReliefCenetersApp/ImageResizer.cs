/*
 * Decodes image bytes into an Android bitmap, scales it so its longer side equals the requested
 * size while keeping the aspect ratio, and encodes the result as JPEG bytes.
 */
using Android.Graphics;
using System.IO;

namespace ReliefCenetersApp
{
    public static class ImageResizer
    {
        public static byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            return ResizeImageAndroid(imageData, width, height);
        }

        public static byte[] ResizeImageAndroid(byte[] imageData, float width, float height)
        {

            float scaledHeight = 0;
            float scaledWidth = 0;
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);


            int sourceHeight = originalImage.Height;
            int sourceWidth = originalImage.Width;

            Bitmap resizedImage;
            // A square image takes the else branch and is fitted to width.
            if (sourceHeight > sourceWidth)
            {
                // Resize to Height
                scaledHeight = height;
                var ratio = sourceHeight / height;
                scaledWidth = sourceWidth / ratio;
            }
            else
            {
                // Resize to Width
                scaledWidth = width;
                // For example, a 4000×3000 source with width 800 gives ratio 5, so the height
                // becomes 600.
                var ratio = sourceWidth / width;
                scaledHeight = sourceHeight / ratio;
            }
            // Fractional sizes are truncated by the int casts, so 600.8 becomes 600.
            resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)scaledWidth, (int)scaledHeight, false);

            //////compressing
            using (MemoryStream ms = new MemoryStream())
            {
                // Quality 100 asks for the least JPEG compression.
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                // The pixels are released once the JPEG is written.
                originalImage.Recycle();
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }
    }
}
