// Stand-in for the outside person-model library: plain data filled by the caller.
using System.Collections.Generic;
using Ancestry.PersonModel;

namespace Ancestry.Facts.PersonModel
{
    /// <summary>A standardized event place, as its components.</summary>
    public class NormalizedPlace
    {
        public List<PlaceComponent> PlaceComponents { get; set; } = new List<PlaceComponent>();
    }
}

namespace Ancestry.PersonModel
{
    /// <summary>One component of a standardized place, such as its identifier in a place authority.</summary>
    public class PlaceComponent
    {
        public PlaceRepresentationType RepresentationType { get; set; }
        public string Value { get; set; }
    }

    /// <summary>What a place component holds: a name, or an ID in the place authority.</summary>
    public enum PlaceRepresentationType
    {
        name,
        identifier
    }
}
