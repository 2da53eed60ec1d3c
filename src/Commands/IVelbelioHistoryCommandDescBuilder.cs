/*
 * Defines a factory that returns a history description builder for a given DbDataManager type, and
 * the builder that turns an added, deleted or edited IDbDataObject into a title and a description.
 */
using System.Collections.Generic;
using VELBELIO.Data.DB;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB.Commands
{
    public interface IVelbelioHistoryCommandDescBuilderFactory
    {
        IVelbelioHistoryCommandDescBuilder CreateBuilderForManager<T>() where T : DbDataManager;
    }

    public interface IVelbelioHistoryCommandDescBuilder
    {
        IVelbelioHistoryCommandDesc GetDescriptionForAdd(IDbDataObject obj, object[] newData, IDictionary<string, object> newDataDictionary);
        IVelbelioHistoryCommandDesc GetDescriptionForDelete(IDbDataObject obj, object[] oldData, IDictionary<string, object> oldDataDictionary);
        /// <summary>
        /// Edit receives both the old and the new values, each as an array and as a dictionary,
        /// where add and delete receive only one side.
        /// </summary>
        IVelbelioHistoryCommandDesc GetDescriptionForEdit(IDbDataObject obj, object[] oldData, object[] newData, IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary);
    }

    public interface IVelbelioHistoryCommandDesc
    {
        string Title { get; }
        string Description { get; }
    }
}
