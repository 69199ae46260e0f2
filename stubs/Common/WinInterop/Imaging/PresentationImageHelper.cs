// Stand-in for the maker's framework (Common.WinInterop.Imaging): re-encodes an image at another size.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Common.WinInterop.Imaging
{
    public static class PresentationImageHelper
    {
        /// <summary>The image scaled to width x height in the format; null when the source is not an image.</summary>
        public static MemoryStream Convert(Stream source, KnownPresentaionImageFormats format, int width, int height)
        {
            try
            {
                using (Image image = Image.FromStream(source))
                using (var bitmap = new Bitmap(width, height))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graphics.DrawImage(image, 0, 0, width, height);
                    }

                    var result = new MemoryStream();
                    bitmap.Save(result, format == KnownPresentaionImageFormats.png ? ImageFormat.Png : ImageFormat.Jpeg);
                    result.Position = 0;
                    return result;
                }
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }
    }
}
