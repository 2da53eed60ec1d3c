using System;
using System.Globalization;
using TaldaTor.Shared;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// Codec of the stored place name (Place.Name): the place text as it is, followed, for a
    /// place from the place authority, by U+001F and "id;latitude;longitude" (invariant culture).
    /// </summary>
    public static class PlaceNameExtensions
    {
        private const char Marker = '\u001F';

        /// <summary>The stored text of a place name; null for null, empty for a place without text or id.</summary>
        public static string EncodePlaceName(this PlaceName placeName)
        {
            if (placeName == null)
            {
                return null;
            }
            if (placeName.PlaceId == null)
            {
                return placeName.Text ?? string.Empty;
            }
            return (placeName.Text ?? string.Empty) + Marker + string.Format(CultureInfo.InvariantCulture, "{0};{1:R};{2:R}",
                placeName.PlaceId.Value, placeName.Latitude, placeName.Longitude);
        }

        /// <summary>The place name in stored text; null for null.</summary>
        public static PlaceName DecodePlaceName(this string text)
        {
            if (text == null)
            {
                return null;
            }
            int marker = text.LastIndexOf(Marker);
            if (marker >= 0)
            {
                string[] parts = text.Substring(marker + 1).Split(';');
                int id;
                double latitude, longitude;
                if (parts.Length == 3
                    && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                    && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
                {
                    return new PlaceName(text.Substring(0, marker), id, latitude, longitude);
                }
            }
            return new PlaceName(text);
        }
    }
}
