// Stand-in for the outside place authority (gazetteer) that comes with the person-model library:
// it knows no places, so GetPlace always returns null.
namespace Ancestry.PersonModel
{
    /// <summary>Looks up a standardized place by its authority ID.</summary>
    public class PlaceAuthority
    {
        /// <summary>The place with this ID; this stand-in knows no places and returns null.</summary>
        public IPlace GetPlace(int placeId)
        {
            return null;
        }
    }

    /// <summary>A standardized place of the place authority.</summary>
    public interface IPlace
    {
        double Latitude { get; }
        double Longitude { get; }
    }
}
