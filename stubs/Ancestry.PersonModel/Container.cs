// Stand-in for the outside person-model library: plain data filled by the caller.
using System.Collections.Generic;

namespace Ancestry.PersonModel
{
    /// <summary>A set of persons with their sources, citations, media and trees, as exchanged with an online tree.</summary>
    public class Container
    {
        public List<Person> Persons { get; set; } = new List<Person>();
        public List<CitationSource> Sources { get; set; } = new List<CitationSource>();
        public List<Citation> Citations { get; set; } = new List<Citation>();
        public List<Media> Media { get; set; } = new List<Media>();
        public List<Tree> Trees { get; set; } = new List<Tree>();
    }

    /// <summary>A tree the container's persons belong to.</summary>
    public class Tree
    {
        public List<TreeMember> Members { get; set; } = new List<TreeMember>();
    }

    /// <summary>A member of a tree, naming the tree's root person.</summary>
    public class TreeMember
    {
        public GID RootPersonGid { get; set; }
    }

    /// <summary>How an item differs from the receiver's copy; an item with no state is unchanged.</summary>
    public enum UpdateStateEnum
    {
        New,
        Modified,
        Deleted
    }
}
