// Stand-in for the outside person-model library: plain data filled by the caller.
using System.Collections.Generic;
using Ancestry.Facts.Date;
using Ancestry.Facts.PersonModel;

namespace Ancestry.PersonModel
{
    /// <summary>A fact of a person: a name, a gender or an event.</summary>
    public abstract class AttributeBase
    {
        public string Id { get; set; }
        public UpdateStateEnum? UpdateState { get; set; }
        public int? Priority { get; set; }
        public List<EvidencePointer> Evidence { get; set; } = new List<EvidencePointer>();
    }

    /// <summary>A person's name.</summary>
    public class Name : AttributeBase
    {
        public string Given { get; set; }
        public string Surname { get; set; }
        public string Suffix { get; set; }
    }

    /// <summary>A person's gender.</summary>
    public class Gender : AttributeBase
    {
        public GenderType Value { get; set; }
    }

    /// <summary>Gender values; named like the receiver's sex values.</summary>
    public enum GenderType
    {
        Unknown,
        Male,
        Female
    }

    /// <summary>
    /// An event or fact with date, place and description; TargetGid names the other person of a
    /// relationship event.
    /// </summary>
    public class Event : AttributeBase
    {
        public EventType Type { get; set; }
        public GID TargetGid { get; set; }
        public string Date { get; set; }
        public NormalizedDate NormalizedDate { get; set; }
        public string Place { get; set; }
        public List<NormalizedPlace> NormalizedPlaces { get; set; } = new List<NormalizedPlace>();
        public string Description { get; set; }
        public EventDetails Details { get; set; } = new EventDetails();
    }

    /// <summary>Event kinds, known to the receiver by number only.</summary>
    public enum EventType
    {
    }

    /// <summary>Further named values of an event.</summary>
    public class EventDetails : Dictionary<string, string>
    {
        /// <summary>The value of the named detail, or null when the event has none.</summary>
        public string GetValue(string name)
        {
            string value;
            return TryGetValue(name, out value) ? value : null;
        }
    }
}
