using System.Globalization;

namespace TaldaTor.Shared
{
    /// <summary>
    /// A place: its text and, for a place from the place authority, its id and coordinates.
    /// Stored through EncodePlaceName / DecodePlaceName (VELBELIO.Data.DB).
    /// </summary>
    public class PlaceName
    {
        public PlaceName(string text)
        {
            Text = string.IsNullOrEmpty(text) ? null : text;
        }

        public PlaceName(string text, int? placeId, double latitude, double longitude)
            : this(text)
        {
            PlaceId = placeId;
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>The place text; null when there is none (an authority place only).</summary>
        public string Text { get; }

        /// <summary>Id in the place authority; null for a free-text place.</summary>
        public int? PlaceId { get; }

        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>The text; for an authority place without text, "#id (latitude, longitude)".</summary>
        public override string ToString()
        {
            if (Text != null || PlaceId == null)
            {
                return Text ?? string.Empty;
            }
            return string.Format(CultureInfo.InvariantCulture, "#{0} ({1}, {2})", PlaceId.Value, Latitude, Longitude);
        }
    }
}
