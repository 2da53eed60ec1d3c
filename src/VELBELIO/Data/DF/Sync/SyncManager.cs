/*
 * Holds five sync views, one each for people, relationships, media files, master sources and
 * repositories. They are given once to the constructor and exposed unchanged through read-only
 * properties, so callers ask this object for the view of the table they report.
 */
namespace VELBELIO.Data.DF.Sync
{
    /// <summary>The sync views of the tables whose changes are reported to the online tree copy.</summary>
    public class SyncManager
    {
        /// <summary>
        /// Arguments are stored without checks; a null argument leaves that property null.
        /// </summary>
        public SyncManager(ISyncObjectProvider personProvider, ISyncObjectProvider relationshipProvider, ISyncObjectProvider artifactProvider,
            ISyncObjectProvider sourceProvider, ISyncObjectProvider repositoryProvider)
        {
            SyncPersonProvider = personProvider;
            SyncRelationshipProvider = relationshipProvider;
            SyncArtifactProvider = artifactProvider;
            SyncSourceProvider = sourceProvider;
            SyncRepositoryProvider = repositoryProvider;
        }

        /// <summary>People.</summary>
        public ISyncObjectProvider SyncPersonProvider { get; }

        /// <summary>Relationships.</summary>
        public ISyncObjectProvider SyncRelationshipProvider { get; }

        /// <summary>Media files.</summary>
        public ISyncObjectProvider SyncArtifactProvider { get; }

        /// <summary>Master sources.</summary>
        public ISyncObjectProvider SyncSourceProvider { get; }

        /// <summary>Repositories.</summary>
        public ISyncObjectProvider SyncRepositoryProvider { get; }
    }
}
