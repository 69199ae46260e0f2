// Stand-in for the maker's framework (Common.WinInterop.Imaging): builds an icon file from images of several sizes.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Common.WinInterop.Imaging
{
    public static class ImageConverterHelper
    {
        /// <summary>An .ico stream holding each given image (null entries are skipped) as a PNG frame.</summary>
        public static Stream ConvertToIconStream(MemoryStream[] images)
        {
            var frames = new List<KeyValuePair<Size, byte[]>>();
            foreach (MemoryStream image in images)
            {
                if (image == null)
                {
                    continue;
                }

                image.Position = 0;
                using (Image picture = Image.FromStream(image))
                using (var png = new MemoryStream())
                {
                    picture.Save(png, ImageFormat.Png);
                    frames.Add(new KeyValuePair<Size, byte[]>(picture.Size, png.ToArray()));
                }
            }

            var icon = new MemoryStream();
            var writer = new BinaryWriter(icon);
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)frames.Count);
            int offset = 6 + (16 * frames.Count);
            foreach (var frame in frames)
            {
                writer.Write((byte)(frame.Key.Width >= 256 ? 0 : frame.Key.Width));
                writer.Write((byte)(frame.Key.Height >= 256 ? 0 : frame.Key.Height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(frame.Value.Length);
                writer.Write(offset);
                offset += frame.Value.Length;
            }

            foreach (var frame in frames)
            {
                writer.Write(frame.Value);
            }

            writer.Flush();
            icon.Position = 0;
            return icon;
        }
    }
}
