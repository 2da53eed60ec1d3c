/*
 * A stored record: an ID, save and remove calls, a trigger hook and XML export, on top of its
 * table metadata.
 */
namespace VELBELIO.Data.DB
{
    /// <summary>
    /// A stored record.
    /// </summary>
    public interface IDbDataObject : IDbDataObjectMetaData
    {
        int ID { get; }

        bool Save();

        bool Remove();

        void PerformTriggers(object[] oldData, object[] newData);

        System.Xml.XmlNode ToXmlNode(System.Xml.XmlDocument doc);
    }
}
