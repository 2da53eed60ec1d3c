/*
 * Declares the contract for managing fact types: lookup by ID, raw insert, save and remove,
 * creation with or without a name, and listing. The FactTypeSaved event reports saves.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using TaldaTor.Shared.Interfaces;
using IFactTypeInfo = TaldaTor.Shared.Interfaces.FactTypeInfo;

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
		IDbFactType CreateFactTypeWithName(string name);
		/// <summary>
		/// IFactTypeInfo is a using alias for FactTypeInfo from the shared interfaces namespace.
		/// </summary>
		IList<IDbFactType> FindAllWithFactTypeInfo(IFactTypeInfo info);
		IList<IDbFactType> GetAll();
		IEnumerable<IDbFactType> EnumerateAllObjects();
	}
}
