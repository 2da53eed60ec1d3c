using VELBELIO.Data.DB;

namespace VELBELIO.Data.NextDB.Managers.Extended
{
    /// <summary>
    /// Adds a source to an object only if that source is not already linked to it.
    /// </summary>
    public interface IExtendedDbCitationLinkManager
    {
        /// <summary>
        /// Добавляем источник к объекту, если такого источника нет.
        /// </summary>
        /// <param name="dataObject">Объект.</param>
        /// <param name="source">Источник.</param>
        /// <param name="sourceLink">Возвращаемое значение - связь источника с объектом.</param>
        /// <param name="isSource">Создать master_source? Если указано null работаем по старому.</param>
        bool AddUniqSource(IDbDataObject dataObject, IDbSource source, ref IDbSourceLink sourceLink, bool? isSource);
    }
}
