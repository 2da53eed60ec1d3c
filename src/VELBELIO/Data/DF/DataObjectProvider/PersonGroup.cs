using System.Drawing;
using VELBELIO.Data.NextDB;

namespace VELBELIO.Data.DF.DataObjectProvider
{
    /// <summary>A person group (dynamic filter) as shown to the host.</summary>
    public class PersonGroup
    {
        public string Name { get; set; }

        public long GroupID { get; set; }

        public long RootPersonID { get; set; }

        public Color groupColor { get; set; }

        public DynamicFilterType Type { get; set; }

        public long PersonsCount { get; set; }

        /// <summary>1-4 for the quarter of a four-colour group, -1 when none.</summary>
        public int ColorIndex { get; set; }
    }
}
