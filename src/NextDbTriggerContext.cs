/*
 * Captures one record change for triggers: the record, its old and new value arrays, and a clock.
 * The constructor infers the operation from which arrays are present. It also marks, per column,
 * whether that column counts as updated, and IsUpdatedColumn reports that flag.
 */
using System;
using VELBELIO.Data.NextDB.Objects;
using VELBELIO.Shared;

namespace VELBELIO.Data.NextDB
{
  public class NextDbTriggerContext
  {
    private readonly NextDbRecord _dbObj;

    private readonly bool[] _updated;
    private readonly object[] _oldData;

    private readonly object[] _newData;
    private readonly TriggerOperation _operation;
    private readonly IDateTimeProvider _dateTimeProvider;

    public NextDbTriggerContext( NextDbRecord dbObj, object[] oldValues, object[] newValues, IDateTimeProvider dateTimeProvider )
    {
      _dbObj = dbObj;
      _oldData = oldValues;
      _newData = newValues;
      // At least one array must be non-null, and the number of flags follows the old values when
      // they are present.
      _updated = new bool[ ( null != _oldData ) ? _oldData.Length : _newData.Length ];
      _dateTimeProvider = dateTimeProvider;

      if( _oldData != null && _newData != null )
      {
        _operation = TriggerOperation.Update;
        object[] o1, o2;
        dbObj.GetDelta( _oldData, _newData, out o1, out o2 );
        for( int i = 0; i < _updated.Length; i++ )
        {
          // A column counts as updated when the second delta array holds anything other than
          // DBNull at its position.
          _updated[ i ] = !DBNull.Value.Equals( o2[ i ] );
        }
      }
      else if( _oldData == null && _newData != null )
      {
        // Inserts and deletes mark every column as updated.
        _operation = TriggerOperation.Insert;
        for( int i = 0; i < _updated.Length; i++ )
        {
          _updated[ i ] = true;
        }
      }
      else if( _oldData != null && _newData == null )
      {
        _operation = TriggerOperation.Delete;
        for( int i = 0; i < _updated.Length; i++ )
        {
          _updated[ i ] = true;
        }
      }
    }

    public bool IsUpdatedColumn( int columnOrdinal )
    {
      return _updated[ columnOrdinal ];
    }

    public int ColumnCount
    {
      get { return _updated.Length; }
    }

    public TriggerOperation Operation
    {
      get { return _operation; }
    }

    public object[] New
    {
      get { return _newData; }
    }

    public object[] Old
    {
      get { return _oldData; }
    }

    public NextDbRecord DataObject
    {
      get { return _dbObj; }
    }

    /// <summary>
    /// Falls back to the system UTC clock when no provider was given.
    /// </summary>
    public DateTime CurrentDateTime => _dateTimeProvider?.CurrentUTC ?? DateTime.UtcNow;
  }
}
