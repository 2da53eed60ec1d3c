using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared
{
    /// <summary>
    /// Description of a fact type (ID, label, class bits) plus the IDs of the built-in types the
    /// person record treats specially.
    /// </summary>
    public class FactTypeData
    {
        public const int Name = 1;
        public const int Birth = 2;
        public const int Death = 3;
        public const int Marriage = 4;
        public const int Divorce = 22;
        public const int Sex = 48;

        public FactTypeData(FactTypeID id, string label, FactTypeInfo info)
        {
            ID = id;
            Label = label;
            Info = info;
        }

        public FactTypeID ID { get; }

        public string Label { get; }

        public FactTypeInfo Info { get; }

        /// <summary>
        /// Default description of a built-in fact type. Marriage, divorce and undefined-relationship
        /// facts are relationship facts; any other ID gives a person fact with no label.
        /// </summary>
        public static FactTypeData GetDefault(FactTypeID id)
        {
            switch ((int)id)
            {
                case Name:
                    return new FactTypeData(id, "Name", FactTypeInfo.None);
                case Birth:
                    return new FactTypeData(id, "Birth", FactTypeInfo.None);
                case Death:
                    return new FactTypeData(id, "Death", FactTypeInfo.None);
                case Marriage:
                    return new FactTypeData(id, "Marriage", FactTypeInfo.IsRelationshipFact);
                case Divorce:
                    return new FactTypeData(id, "Divorce", FactTypeInfo.IsRelationshipFact);
                case Sex:
                    return new FactTypeData(id, "Sex", FactTypeInfo.None);
                case (int)FactTypeID.Identity:
                    return new FactTypeData(id, "Identity", FactTypeInfo.None);
                case (int)FactTypeID.REL_UNDEFINEDRELATIONSHIP:
                    return new FactTypeData(id, "Relationship", FactTypeInfo.IsRelationshipFact);
                default:
                    return new FactTypeData(id, string.Empty, FactTypeInfo.None);
            }
        }
    }
}
