using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TaldaTor.Shared;
using VELBELIO.Data.DB;
using VELBELIO.Data.DF.SQLiteImpl;
using VELBELIO.Data.NextDB.Commands;
using VELBELIO.Data.NextDB.Managers;

namespace VELBELIO.Data.NextDB
{
    /// <summary>
    /// The database a SQLite tree file opens as: the managers of VelbelioNextDatabaseManagerBase
    /// over a SQLiteStorage, with compaction and the titles and descriptions of the change log.
    /// </summary>
    public class VelbelioNextDatabaseManager : VelbelioNextDatabaseManagerBase
    {
        public VelbelioNextDatabaseManager(IVelbelioFileDatabase storage)
            : base(storage)
        {
            // The home-person picture setting asks ImageUtils for a cropped picture by person id:
            // the person's preferred media file, cut to the person's crop. A read-only database
            // (such as the factory's export) saves no setting, so it leaves the provider to the open tree.
            if (storage.IsReadOnly)
            {
                return;
            }
            VELBELIO.Shared.ImageUtils.HomePersonThumbnailProvider = personId =>
            {
                IDbPerson person = ((IDbManagersProvider)this).DbPersonManager.Get(personId);
                IDbMediaFile media = person?.PreferredMediaFile;
                var picture = media == null ? null : VELBELIO.Shared.ImageUtils.CreateThumbnail(media.FileName, person.PreferredMediaFileCrop as CropRect) as System.Drawing.Bitmap;
                return picture == null ? null : new System.IO.MemoryStream(VELBELIO.Shared.ImageUtils.SaveThumbnail(picture));
            };
        }

        /// <summary>Rebuilds the file and checks its integrity; false when the check still fails after re-indexing.</summary>
        protected override bool CompactAndRepairDatabase()
        {
            var storage = Storage as SQLiteStorage;
            if (storage == null)
            {
                throw new NotSupportedException("Only a SQLite tree file can be compacted here.");
            }
            return storage.CompactAndRepair();
        }

        /// <summary>The builder of change-log titles and descriptions for the records of manager T.</summary>
        public override IVelbelioHistoryCommandDescBuilder CreateBuilderForManager<T>()
        {
            return new HistoryCommandDescBuilder(this, RecordKind(typeof(T)));
        }

        /// <summary>"DbChildRelationshipManager" gives "child relationship".</summary>
        private static string RecordKind(Type managerType)
        {
            string name = managerType.Name;
            if (name.StartsWith("Db", StringComparison.Ordinal))
            {
                name = name.Substring(2);
            }
            if (name.EndsWith("Manager", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "Manager".Length);
            }
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ").ToLowerInvariant();
        }

        /// <summary>
        /// Change-log text from a changed record's values: the title says what happened to which
        /// kind of record ("Added person"), the description names the record ("John Smith"), and
        /// for an edit lists the changed columns with their old and new values.
        /// </summary>
        private sealed class HistoryCommandDescBuilder : IVelbelioHistoryCommandDescBuilder
        {
            private static readonly string[] Unshown = { "ID", "CreateDate", "UpdateDate", "ModifyDate", "SyncVersion", "UID", "Thumbnail", "DateSort1", "DateSort2", "DateModifier1", "DateModifier2" };
            private static readonly string[] NameColumns = { "FullName", "Name", "Title", "FileCaption", "FileName", "Url", "NoteText", "TaskText", "Text" };

            private readonly IDbManagersProvider _managers;
            private readonly string _kind;

            public HistoryCommandDescBuilder(IDbManagersProvider managers, string kind)
            {
                _managers = managers;
                _kind = kind;
            }

            public IVelbelioHistoryCommandDesc GetDescriptionForAdd(IDbDataObject obj, object[] newData, IDictionary<string, object> newDataDictionary)
            {
                return new HistoryCommandDesc("Added " + _kind, Describe(newDataDictionary, obj));
            }

            public IVelbelioHistoryCommandDesc GetDescriptionForDelete(IDbDataObject obj, object[] oldData, IDictionary<string, object> oldDataDictionary)
            {
                return new HistoryCommandDesc("Deleted " + _kind, Describe(oldDataDictionary, obj));
            }

            public IVelbelioHistoryCommandDesc GetDescriptionForEdit(IDbDataObject obj, object[] oldData, object[] newData,
                IDictionary<string, object> oldDataDictionary, IDictionary<string, object> newDataDictionary)
            {
                var changes = new List<string>();
                foreach (KeyValuePair<string, object> pair in newDataDictionary ?? new Dictionary<string, object>())
                {
                    object old = null;
                    oldDataDictionary?.TryGetValue(pair.Key, out old);
                    if (!Unshown.Contains(pair.Key) && Shown(old) != Shown(pair.Value))
                    {
                        changes.Add(pair.Key + ": " + Shown(Readable(pair.Key, old)) + " -> " + Shown(Readable(pair.Key, pair.Value)));
                    }
                }
                string description = Describe(newDataDictionary, obj);
                if (changes.Count > 0)
                {
                    description += " (" + string.Join("; ", changes) + ")";
                }
                return new HistoryCommandDesc("Edited " + _kind, description);
            }

            /// <summary>
            /// The record's name as its values give it: a person's name, a fact's type, date and
            /// text, a couple's names, a name-like column, or else the record's ID.
            /// </summary>
            private string Describe(IDictionary<string, object> values, IDbDataObject obj)
            {
                if (values == null)
                {
                    return string.Empty;
                }
                object factType;
                if (values.TryGetValue("FactTypeID", out factType) && factType != null)
                {
                    int factTypeId = Convert.ToInt32(factType, CultureInfo.InvariantCulture);
                    string text = Value(values, "Text");
                    return Join(" ", new[]
                    {
                        _managers.DbFactTypeManager.Get(factTypeId)?.Name,
                        Value(values, "Date")?.DecodeDate()?.ToString(),
                        factTypeId == FactTypeData.Name ? PersonName.Decode(text).FullName : text
                    });
                }
                if (values.ContainsKey("Person1ID") && values.ContainsKey("Person2ID"))
                {
                    return Join(" & ", new[] { NameOf(values["Person1ID"]), NameOf(values["Person2ID"]) });
                }
                if (values.ContainsKey("PersonID") && values.ContainsKey("RelationshipID"))
                {
                    return NameOf(values["PersonID"]);
                }
                foreach (string column in NameColumns)
                {
                    string text = Value(values, column);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        return column == "Name" ? text.DecodePlaceName()?.Text ?? text : text;
                    }
                }
                object id;
                long number = values.TryGetValue("ID", out id) && id != null ? Convert.ToInt64(id, CultureInfo.InvariantCulture) : 0;
                if (number <= 0 && obj != null)
                {
                    number = obj.ID;
                }
                return number > 0 ? "#" + number.ToString(CultureInfo.InvariantCulture) : string.Empty;
            }

            private string NameOf(object personId)
            {
                if (personId == null)
                {
                    return null;
                }
                IDbPerson person = _managers.DbPersonManager.Get(Convert.ToInt32(personId, CultureInfo.InvariantCulture));
                return person == null ? null : string.IsNullOrWhiteSpace(person.FullName) ? "#" + person.ID.ToString(CultureInfo.InvariantCulture) : person.FullName;
            }

            /// <summary>A fact's date as its text and a place by its name; other values as stored.</summary>
            private object Readable(string column, object value)
            {
                if (column == "Date")
                {
                    return (value as string)?.DecodeDate()?.ToString();
                }
                if (column == "PlaceID" && value != null)
                {
                    return _managers.DbPlaceManager.Get(Convert.ToInt32(value, CultureInfo.InvariantCulture))?.Name.DecodePlaceName()?.Text;
                }
                return value;
            }

            private static string Value(IDictionary<string, object> values, string column)
            {
                object value;
                return values.TryGetValue(column, out value) ? value as string : null;
            }

            private static string Join(string separator, IEnumerable<string> parts)
            {
                return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
            }

            private static string Text(object value)
            {
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            private static string Shown(object value)
            {
                string text = Text(value);
                return string.IsNullOrEmpty(text) ? "(empty)" : text;
            }
        }

        private sealed class HistoryCommandDesc : IVelbelioHistoryCommandDesc
        {
            public HistoryCommandDesc(string title, string description)
            {
                Title = title;
                Description = description;
            }

            public string Title { get; }

            public string Description { get; }
        }
    }
}
