using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Valrivan.ZenlaLia.Utils.Helpers
{
    /// <summary>
    /// Conversions between base64, WPF bitmaps and System.Drawing bitmaps.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// Decodes base64 image data (png, jpeg, gif, bmp...) into a frozen BitmapImage.
        /// </summary>
        public static BitmapImage Base64ToImage(string base64)
        {
            var bytes = Convert.FromBase64String(base64);
            using (var stream = new MemoryStream(bytes))
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// The PNG encoding of <paramref name="image"/>.
        /// </summary>
        public static byte[] GetImageByteArray(BitmapSource image)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Fits <paramref name="width"/> x <paramref name="height"/> within the max bounds keeping
        /// its ratio, never enlarging; a bound of 0 or less does not limit. Returns (scale, width, height),
        /// width and height rounded and at least 1.
        /// </summary>
        public static Tuple<double, int, int> GetDecodePixelWidthAndHeight(double width, double height, double maxWidth, double maxHeight)
        {
            double scale = 1;
            if (maxWidth > 0 && width > maxWidth)
            {
                scale = maxWidth / width;
            }
            if (maxHeight > 0 && height * scale > maxHeight)
            {
                scale = maxHeight / height;
            }
            return Tuple.Create(scale,
                Math.Max(1, (int)Math.Round(width * scale)),
                Math.Max(1, (int)Math.Round(height * scale)));
        }

        /// <summary>
        /// A System.Drawing copy of <paramref name="source"/>.
        /// </summary>
        public static Bitmap WpfBitmapSourceToBitmap(BitmapSource source)
        {
            using (var stream = new MemoryStream(GetImageByteArray(source)))
            using (var decoded = new Bitmap(stream))
            {
                return new Bitmap(decoded);
            }
        }

        /// <summary>
        /// A high-quality resized copy of <paramref name="image"/>.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int width, int height)
        {
            var result = new Bitmap(width, height);
            result.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (var graphics = Graphics.FromImage(result))
            using (var attributes = new ImageAttributes())
            {
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                graphics.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
            }
            return result;
        }

        /// <summary>
        /// The PNG encoding of <paramref name="bitmap"/> as base64.
        /// </summary>
        public static string BitmapToPngBase64(Bitmap bitmap)
        {
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
