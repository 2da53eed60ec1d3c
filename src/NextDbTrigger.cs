/*
 * Updates linked records when a trigger fires, once Condition accepts the context. Each Filter
 * criterion becomes a key/value pair, and GetAll on the linked table's manager uses the pairs to
 * return records. Each TriggerBehavior then copies a transformed column of the triggering record
 * into every returned record, and each record is saved once.
 */
using System;
using System.Collections.Generic;
using VELBELIO.Data.DF.Utils;

namespace VELBELIO.Data.NextDB
{
  public class TriggerFilter
  {
    /// <summary>
    /// Item1 is the key passed on to GetAll, and Item2 is either a column ordinal or a literal,
    /// depending on Item3.
    /// </summary>
    public Tuple<int, object, TriggerDataOption>[] Criteria;
  }

  public class TriggerBehavior
  {
    public int SourceColumn;
    public int DestinationColumn;

    public Func<NextDbTriggerContext, object, object> Transform = ( c, d ) => d;
  }

  public class NextDbTrigger
  {
    public TriggerFilter Filter { get; set; }

    public TriggerOperation Operation;

    public IDbRecordMetaData DataObject;

    public TriggerBehavior[] Behaviors { get; set; }

    public Func<NextDbTriggerContext, bool> Condition = ( c ) => true;

    public void Execute( NextDbTriggerContext context )
    {
      if( !Condition( context ) )
      {
        return;
      }

      List<KeyValuePair<int, object>> kv = new List<KeyValuePair<int, object>>();
      foreach( Tuple<int, object, TriggerDataOption> filter in Filter.Criteria )
      {
        switch( filter.Item3 )
        {
          case TriggerDataOption.Current:
            // Column values are coerced to a nullable int and a null becomes 0, so a missing value
            // filters on 0 rather than on null.
            kv.Add( new KeyValuePair<int, object>( filter.Item1, context.DataObject.GetData<object>( filter.Item2.ToInt32() ).ToNInt32() ?? 0 ) );
            break;
          case TriggerDataOption.New:
            // New is null for deletes and Old is null for inserts, so these options need a context
            // of the matching operation.
            kv.Add( new KeyValuePair<int, object>( filter.Item1, context.New[ filter.Item2.ToInt32() ].ToNInt32() ?? 0 ) );
            break;
          case TriggerDataOption.Old:
            kv.Add( new KeyValuePair<int, object>( filter.Item1, context.Old[ filter.Item2.ToInt32() ].ToNInt32() ?? 0 ) );
            break;
          case TriggerDataOption.LiteralInt:
            kv.Add( new KeyValuePair<int, object>( filter.Item1, filter.Item2 ) );
            break;
          case TriggerDataOption.LiteralObject:
            kv.Add( new KeyValuePair<int, object>( filter.Item1, filter.Item2 ) );
            break;
        }
      }


      // The manager must be a DbDataManager; otherwise the as-cast yields null and this line
      // throws.
      var all = ( context.DataObject.DbDataManager.NextDB.ManagerByID( ( NextDbUtil.TableID )this.DataObject.Table.LinkTableID ) as Managers.DbDataManager ).GetAll( this.DataObject, kv.ToArray() );

      foreach( VELBELIO.Data.NextDB.Objects.NextDbRecord sm in all )
      {
        foreach( TriggerBehavior behavior in Behaviors )
        {
          sm.SetData( behavior.DestinationColumn, behavior.Transform( context, context.DataObject.GetData<object>( behavior.SourceColumn ) ) );
        }
        sm.Save();
      }
    }
  }
}
