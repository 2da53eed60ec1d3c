namespace TaldaTor.Shared
{
    /// <summary>
    /// Rectangular crop of a picture: values up to 1 are fractions of the picture's size, larger
    /// ones pixels (see ImageUtils.CreateThumbnail).
    /// </summary>
    public class CropRect : ICropShape
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
