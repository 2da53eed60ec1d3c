/*
 * Exposes a stored dynamic filter through typed properties over the record's data object: name,
 * type, root person, colour list, frozen flag and result-ready flag. Each setter compares with the
 * stored value and leaves the field alone when nothing changes. Colours are stored as a JSON array
 * of ARGB integers and cached after the first parse. The filter's person pairs are loaded from the
 * manager by record ID the first time they are read, unless a caller has already assigned them.
 * `ResetPersons` brings back the lazy loading.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;

using VELBELIO.Data.DF.DataObjects;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.DataObjectProvider;
using VELBELIO.Data.DF.Utils;
using VELBELIO.Data.NextDB.Managers;
using VELBELIO.Data.NextDB.Managers.Extended;

namespace VELBELIO.Data.NextDB.Objects
{
    public sealed class NextDbDynamicFilter : NextDbRecord, IDbDynamicFilter
    {
        /// <summary>
        /// These strings are the keys into `DataObject.Fields`, and they must match the column
        /// names in `NextDbDynamicFilterMetaData`.
        /// </summary>
        public const string ColumnTitleName = "Name";
        public const string ColumnTitleType = "Type";
        public const string ColumnTitleRootPersonID = "RootPersonID";
        public const string ColumnTitleColors = "Colors";
        public const string ColumnTitleIsFrozen = "IsFrozen";
        public const string ColumnTitleResultSetIsReady = "ResultSetIsReady";

        private readonly IExtendedDbDynamicFilterManager _manager;

        #region Construction

        public NextDbDynamicFilter(IDataObject dataObj, IExtendedDbDynamicFilterManager manager)
            : base(dataObj)
        {
            _manager = manager;
        }

        #endregion

        #region NextDbObject Overrides

        public override IDbDataManager DbDataManager
        {
            get { return _manager; }
        }

        protected override IDbRecordMetaData GetMetaData()
        {
            // Returns the single static `MetaData` instance shared by all filters.
            return MetaData;
        }

        #endregion

        #region Next Additions

        public override DateTime CreateDate { get; set; }

        public override DateTime UpdateDate { get; set; }
        #endregion

        #region Field Implementation

        string IDbDynamicFilter.Name
        {
            get => (string) DataObject.Fields[ColumnTitleName];
            set
            {
                // String `==` compares by value, so setting the same text, or null over null,
                // writes nothing.
                if ((string)DataObject.Fields[ColumnTitleName] == value) return;

                DataObject.Fields[ColumnTitleName] = value;
            }
        }

        DynamicFilterType IDbDynamicFilter.Type
        {
            // Reads through IntegralUnboxing. The setter below compares the same way, and a null
            // field always takes the new value.
            get => (DynamicFilterType)IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleType]);
            set
            {
                if (DataObject.Fields[ColumnTitleType] != null && (DynamicFilterType)IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleType]) == value) return;

                DataObject.Fields[ColumnTitleType] = value;
            }
        }

        int IDbDynamicFilter.RootPersonID
        {
            // A null field reads as 0. The setter still writes 0 over a null field, because its
            // equality test runs only when the field is non-null.
            get => DataObject.Fields[ColumnTitleRootPersonID] != null ? IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleRootPersonID]) : 0;
            set
            {
                if (DataObject.Fields[ColumnTitleRootPersonID] != null && IntegralUnboxing.ToInt32(DataObject.Fields[ColumnTitleRootPersonID]) == value) return;

                DataObject.Fields[ColumnTitleRootPersonID] = value;
            }
        }
        /// <summary>
        /// Cache for `Colors`. It is filled on the first read and replaced by the setter, but it is
        /// not refreshed if the Colors field is changed directly in `DataObject.Fields`.
        /// </summary>
        private IEnumerable<Color> _colors;
        public IEnumerable<Color> Colors
        {
            get
            {
                if (_colors == null)
                {
                    // `as string` gives null for a missing or non-string value, and `ParseColors`
                    // turns null into an empty sequence.
                    string colorCsv = DataObject.Fields[ColumnTitleColors] as string;
                    _colors = ParseColors(colorCsv);
                }

                return _colors;
            }
            set
            {
                _colors = value;

                if (_colors != null)
                {
                    // Opaque red has ARGB 0xFFFF0000, which is -65536 as an `int`, so a list
                    // holding only red is stored as the text "[-65536]".
                    int[] colorArgbs = _colors.Select(c => c.ToArgb()).ToArray();
                    // An empty sequence falls through and nulls the field, while `_colors` keeps
                    // the empty sequence.
                    if (colorArgbs != null && colorArgbs.Length > 0)
                    {
                        var argbJson = JsonConvert.SerializeObject(colorArgbs);
                        DataObject.Fields[ColumnTitleColors] = argbJson;
                        return;
                    }
                }

                DataObject.Fields[ColumnTitleColors] = null;
            }
        }
        /// <summary>
        /// Null, whitespace or malformed JSON all yield an empty sequence. The JSON text "null"
        /// deserializes to a null array, so `Select` throws and the catch also returns empty.
        /// "[-65536]" yields one Color. The result is a deferred `Select` over the parsed array.
        /// </summary>
        public static IEnumerable<Color> ParseColors(string argbJson)
        {
            IEnumerable<Color> colors = null;

            if (string.IsNullOrWhiteSpace(argbJson))
            {
                colors = Enumerable.Empty<Color>();
            }
            else
            {
                try
                {
                    int[] colorArgbs = JsonConvert.DeserializeObject<int[]>(argbJson);
                    colors = colorArgbs.Select(argb => Color.FromArgb(argb));
                }
                catch (Exception)
                {
                    colors = Enumerable.Empty<Color>();
                }
            }

            return colors;
        }

        #region Color Setters Continued
        Color? IDbDynamicFilter.Color1
        {
            get
            {
                // `Count()` enumerates the whole sequence; fewer colours than the slot number
                // gives null. Color2 to Color4 follow the same pattern for slots 2 to 4.
                return Colors.Count() >= 1 ? Colors.ElementAt(0) : default(Color?);
            }
        }

        Color? IDbDynamicFilter.Color2
        {
            get
            {
                return Colors.Count() >= 2 ? Colors.ElementAt(1) : default(Color?);
            }
        }

        Color? IDbDynamicFilter.Color3
        {
            get
            {
                return Colors.Count() >= 3 ? Colors.ElementAt(2) : default(Color?);
            }
        }

        Color? IDbDynamicFilter.Color4
        {
            get
            {
                return Colors.Count() >= 4 ? Colors.ElementAt(3) : default(Color?);
            }
        }

        void IDbDynamicFilter.SetSingleColor(Color? color)
        {
            // A null colour clears the list: the field becomes null and the cache becomes null, so
            // the next read parses the null field and returns an empty sequence.
            Colors = color != null ? new[] { color.Value } : null;
        }
        #endregion

        bool IDbDynamicFilter.IsFrozen
        {
            // A null or missing field reads as false.
            get => BooleanUnboxing.ToNBool(DataObject.Fields[ColumnTitleIsFrozen]) ?? false;
            set
            {
                // Ignore duplicate set value
                if (value == ((IDbDynamicFilter)this).IsFrozen) return;

                // False is stored as null rather than false, so the field only ever holds true or
                // null after a set.
                DataObject.Fields[ColumnTitleIsFrozen] = (value) ? value : (bool?) null;
            }
        }

        public IEnumerable<Tuple<long, long>> Persons
        {
            get
            {
                // The manager is asked only when nothing is cached and no caller has assigned the
                // list. Assigning null therefore keeps it null with no reload until
                // `ResetPersons`. If the manager returns null, the fetch runs again on every read.
                if (_persons == null && !_personsHasBeenSet)
                {
                    _persons = _manager.GetFilterPersons(this.ID);
                }

                return _persons;
            }
            set
            {
                _persons = value;
                _personsHasBeenSet = true;
            }
        }

        public bool ResultSetIsReady
        {
            get => BooleanUnboxing.ToNBool(DataObject.Fields[ColumnTitleResultSetIsReady]) ?? false;
            set
            {
                if (value == this.ResultSetIsReady) return;

                // Like IsFrozen, true is stored as true and false as null.
                DataObject.Fields[ColumnTitleResultSetIsReady] = (value == true) ? value : (bool?)null;
            }
        }

        public bool PersonsHasBeenSet
        {
            get => _personsHasBeenSet;

        }

        IEnumerable<Tuple<long, long>> _persons = null;
        bool _personsHasBeenSet = false;

        public void ResetPersons()
        {
            // Clearing the flag as well as the list makes the next `Persons` read fetch from the
            // manager again.
            _personsHasBeenSet = false;
            _persons = null;
        }
  #endregion

        int IComparable.CompareTo(object obj)
        {
            // A null `obj` also fails the `as` cast and reaches the exception. Other filters are
            // ordered by their `ToString()` text with `string.CompareTo`, which is
            // culture-sensitive.
            var foo = obj as IDbDynamicFilter;
            if (foo != null)
            {
                return ToString().CompareTo(foo.ToString());
            }

            var builder = new System.Text.StringBuilder();
            builder.AppendFormat("Object is not a(n) {0}", GetType().Name);
            throw new ArgumentException(builder.ToString());
        }

        /// <summary>
        /// Shared by every filter through `GetMetaData`.
        /// </summary>
        public static NextDbDynamicFilterMetaData MetaData = new NextDbDynamicFilterMetaData();
    }
}
