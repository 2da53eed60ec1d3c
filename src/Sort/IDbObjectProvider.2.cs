using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB.Sort
{
    /// <summary>
    /// В SortedList для оптимизации храним (кэшируем) только необходимую информацию для сортировки и нахождения объектов по указанной строке. 
    /// После чего для получения полных данных по определенному объекту у провайдера производим запрос к БД. 
    /// Чтобы избежать зависимости конкретного объекта SortedList от конкретного провайдера данных,
    /// все провайдеры данных в конструктор SortedList передают обьект, который реализует следующий интерфейс:
    /// </summary>
    internal interface IDbObjectProvider<DataObjectType>
    {
        /// <summary>
        /// Resolves a full object from a generic data object; the sorted list caches only sort and
        /// search keys and asks the provider for the rest.
        /// </summary>
        DataObjectType GetObjectByIDataObject(IDataObject ido);

        /// <summary>
        /// Этот метод позволяет получить объект из кэша SortedList, что бы затем использовать его для загрузки всех данных объекта из БД.
        /// </summary>
        /// <param name="idObject">ProviderID</param>
        /// <returns>null в случае возникновения ошибки.</returns>
        DataObjectType GetCachedObjectByID(int idObject);
    }
}
