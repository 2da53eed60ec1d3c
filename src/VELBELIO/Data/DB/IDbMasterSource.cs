/*
 * Describes a stored master source: bibliographic text fields, a repository held as an object and
 * as RepositoryID, an integer SourceType, and the sources and media files tied to it, with members
 * to create, add and remove media.
 */
using System;
using System.Collections.Generic;

namespace VELBELIO.Data.DB
{
    /// <summary>Record interface implemented by NextDbMasterSource.</summary>
    public interface IDbMasterSource : IDbDataObject, IDbMediaCounter, IComparable
    {
        string Title { get; set; }
        string Author { get; set; }
        string PublisherName { get; set; }
        string PublisherLocation { get; set; }
        string PublishDate { get; set; }
        int RepositoryID { get; set; }
        IDbRepository Repository { get; set; }
        string CallNumber { get; set; }
        string Comments { get; set; }
        string PID { get; set; }
        int SourceType { get; set; }
        /// <summary>
        /// SourceData can only be read here, while TemplateData, an object array, can also be set.
        /// </summary>
        string SourceData { get; }
        object[] TemplateData { get; set; }
        IList<IDbSource> AssociatedSources { get; }
        IDbMediaFile CreateMediaFile();
        bool AddMediaFile(IDbMediaFile mediaFile);
        void Remove(IDbMediaFile mediaFile);
        IList<IDbMediaFile> MediaFiles { get; }
        IList<long> MediaFilesIds(bool includePrivate);
        IDbMediaLink GetMediaLink(int mediaId);
    }
}
