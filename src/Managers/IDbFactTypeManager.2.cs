/*
 * Declares fact-type storage: typed Get, InsertObject, SaveObject and RemoveObject over
 * IDbDataManager, plus a FactTypeSaved event and a provider.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using MyFamily.Shared.Interfaces;
using System;

namespace VELBELIO.Data.NextDB.Managers
{
    public interface IDbFactTypeManager : IDbDataManager
    {
		event EventHandler<DataEventArgs> FactTypeSaved;
        IFactTypeProvider FactTypeProvider { get; }

        IDbFactType Get(int id);

        IDbFactType InsertObject(object[] data);

        bool SaveObject(IDbFactType dbDO);

        bool RemoveObject(IDbFactType dbDO);


        IDbFactType CreateFactType();

        /// <summary>
        /// Filters by one FactTypeInfo value, whereas GetAll and EnumerateAllObjects cover every
        /// fact type.
        /// </summary>
        IList<IDbFactType> FindAllWithFactTypeInfo(FactTypeInfo info);

        IList<IDbFactType> GetAll();

        IEnumerable<IDbFactType> EnumerateAllObjects();
    }
}
