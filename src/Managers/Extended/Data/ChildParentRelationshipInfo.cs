/*
 * Immutable record pairing a child relationship ID with a parent ID, both people's reversed full
 * names and a nature ID. The constructor fixes every value, and the properties expose them
 * get-only.
 */
namespace VELBELIO.Data.NextDB.Managers.Extended.Data
{
    public class ChildParentRelationshipInfo
    {
        public ChildParentRelationshipInfo(long childRelId, long parentId, string childFullNameReversed, 
            string parentFullNameReversed, int natureId)
        {
            ChildRelId = childRelId;
            ParentId = parentId;
            ChildFullNameReversed = childFullNameReversed;
            ParentFullNameReversed = parentFullNameReversed;
            NatureId = natureId;
        }

        public long ChildRelId { get; }
        public long ParentId { get; }
        public string ChildFullNameReversed { get; }
        public string ParentFullNameReversed { get; }
        public int NatureId { get; }
    }
}
