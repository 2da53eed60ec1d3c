// Stand-in for the outside person-model library: the global ID its items carry.
using System;
using System.Globalization;

namespace Ancestry.PersonModel
{
    /// <summary>
    /// Global ID of an imported person-model item. Two GIDs are equal when their identifiers are
    /// equal; an identifier that holds a local record ID converts to int.
    /// </summary>
    public sealed class GID : IEquatable<GID>
    {
        public GID(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }

        public string Value
        {
            get { return Identifier; }
        }

        /// <summary>Parses the identifier as an int (throws when it is not numeric).</summary>
        public static implicit operator int(GID gid)
        {
            return int.Parse(gid.Identifier, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public static bool operator ==(GID a, GID b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(GID a, GID b)
        {
            return !(a == b);
        }

        public bool Equals(GID other)
        {
            return !ReferenceEquals(other, null) && string.Equals(Identifier, other.Identifier, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GID);
        }

        public override int GetHashCode()
        {
            return Identifier == null ? 0 : Identifier.GetHashCode();
        }

        public override string ToString()
        {
            return Identifier;
        }
    }
}
