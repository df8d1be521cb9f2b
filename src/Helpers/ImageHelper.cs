/*
 * Turns an image into its bytes in a chosen format by saving it to a memory stream.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace EvlaNia.Helpers
{
    public static class ImageHelper
    {
        public static byte[] ToByteArray(this Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}
