using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using TaldaTor.Shared;

namespace VELBELIO.Shared
{
    /// <summary>
    /// Thumbnails and image encoding (System.Drawing).
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Largest width and height of a thumbnail, in pixels.
        /// </summary>
        public const int ThumbnailSize = 150;

        /// <summary>
        /// Matches file names of images (for the SQL REGEXP function).
        /// </summary>
        public const string IsImageRegEx = @"(?i)\.(jpe?g|jpe|jfif|png|gif|bmp|dib|tiff?|ico|emf|wmf)$";

        /// <summary>
        /// Matches file names of tap files.
        /// </summary>
        public const string IsTapRegEx = @"(?i)\.tap$";

        /// <summary>
        /// Supplies the (cropped) picture of a person as an image stream; set by whoever can read
        /// the tree. GetHomePersonThumbnailStream gives null while it is not set.
        /// </summary>
        public static Func<int, Stream> HomePersonThumbnailProvider { get; set; }

        /// <summary>
        /// Thumbnail (a Bitmap) of an image file, or null when the file is missing or no image.
        /// </summary>
        public static object CreateThumbnail(string file)
        {
            return CreateThumbnail(file, null);
        }

        /// <summary>
        /// Thumbnail of the part of the image inside the crop rectangle (the whole image when
        /// crop is null). Crop values up to 1 are fractions of the image size, larger ones pixels.
        /// </summary>
        public static object CreateThumbnail(string file, CropRect crop)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return null;
            }

            try
            {
                using (var stream = new MemoryStream(File.ReadAllBytes(file)))
                using (var image = Image.FromStream(stream))
                {
                    var area = new RectangleF(0, 0, image.Width, image.Height);
                    if (crop != null)
                    {
                        var fractions = new[] { crop.X, crop.Y, crop.Width, crop.Height }.All(v => v <= 1);
                        var sx = fractions ? image.Width : 1;
                        var sy = fractions ? image.Height : 1;
                        area.Intersect(new RectangleF((float)(crop.X * sx), (float)(crop.Y * sy), (float)(crop.Width * sx), (float)(crop.Height * sy)));
                        if (area.Width < 1 || area.Height < 1)
                        {
                            area = new RectangleF(0, 0, image.Width, image.Height);
                        }
                    }

                    var scale = Math.Min(1.0, Math.Min(ThumbnailSize / area.Width, ThumbnailSize / area.Height));
                    var width = Math.Max(1, (int)Math.Round(area.Width * scale));
                    var height = Math.Max(1, (int)Math.Round(area.Height * scale));
                    var thumbnail = new Bitmap(width, height);
                    using (var g = Graphics.FromImage(thumbnail))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(image, new Rectangle(0, 0, width, height), area, GraphicsUnit.Pixel);
                    }

                    return thumbnail;
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is OutOfMemoryException || ex is ExternalException || ex is IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// JPEG bytes of a thumbnail; null gives null.
        /// </summary>
        public static byte[] SaveThumbnail(Bitmap thumbnail)
        {
            if (thumbnail == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                var jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                using (var parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(Encoder.Quality, 90L);
                    thumbnail.Save(stream, jpeg, parameters);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// The image as base64 PNG text, prefixed with "base64:" when addPrefix; null gives null.
        /// </summary>
        public static string GetBase64Image(Image image, bool addPrefix = true)
        {
            if (image == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                var text = Convert.ToBase64String(stream.ToArray());
                return addPrefix ? "base64:" + text : text;
            }
        }

        /// <summary>
        /// The image (a Bitmap) encoded in the bytes; null or empty gives null.
        /// </summary>
        public static object ImageFromBytes(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            using (var stream = new MemoryStream(data))
            using (var image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// The home person's picture from HomePersonThumbnailProvider, or null.
        /// </summary>
        public static Stream GetHomePersonThumbnailStream(int personId)
        {
            return HomePersonThumbnailProvider?.Invoke(personId);
        }
    }
}
