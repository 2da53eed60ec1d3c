using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>
    /// A record that counts the media linked to it directly and through the records below it.
    /// </summary>
    public interface IDbMediaCounter
    {
        int MediaDirectlyLinkedCount { get; set; }

        int MediaIndirectlyLinkedCount { get; set; }

        int MediaLinkedCount { get; }

        bool HasLinkedMedia { get; }

        IList<IDbMediaCounter> UpLinkedMediaCounterObjects { get; }
    }
}
