/*
 * Runs a query and exposes its rows through typed, null-tolerant getters and reflection-based
 * object filling. The RecordInterface constructor completes the SQL from the string table when
 * needed, executes it and reads the first row, so a fresh instance already sits on row one and Eof
 * tells whether any row came back. Getters resolve names through dFields and read the current row;
 * Read advances, and the enumerators yield a RecordReader per row and close the reader at the end.
 * Static helpers wrap the open, read and dispose cycle for one record or a list.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using BelleLio;

namespace BelleLio {
    internal class ImageAttribute : TeltaZo.DataInterfaceBase<ImageAttribute.WindowAttribute> {
        public ImageAttribute(string sTable, DbConnection connection)
            : base(sTable, null, null, connection) {
        }
        public ImageAttribute(string sTable, string sKeyField, DbConnection connection)
            : base(sTable, sKeyField, null, connection) {
        }
        /// <summary>
        /// Builds the field map once and only when a parent is set; the map is always empty,
        /// returned after MakeSchema(o) has run.
        /// </summary>
        protected override void MakeFields(object o = null) {
            if (vField != null || parent == null)
                return;
            vField = CreateFields(o);
        }

        private Dictionary<string, FieldInfo> CreateFields(object o = null) {
            MakeSchema(o);
            return new Dictionary<string, FieldInfo>();
        }

        public class WindowAttribute {
        }
    }
}
namespace TeltaZo {
    public class RecordInterface : IDisposable, IEnumerable<RecordReader>  
    {
        const int iQueryTimeout = 45;
        DbCommand oCommand;
        DbDataReader oReader;
        bool _eof;
        bool read;
        string sSelect;
        System.Collections.Generic.Dictionary<string, int> dFields = new System.Collections.Generic.Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The query is checked in lower case: unless it contains the table string at offset 1976
        /// or starts with the one at 1991, the string at 1927 is put in front. Columns are indexed
        /// once, and a repeated column name overwrites the earlier ordinal.
        /// </summary>
        public RecordInterface(string sSelect, DbConnection Connection, bool caseSensitive = false)  
        {
            string s = sSelect.ToLower();
            if (!s.Contains(AssemblySite.RebuildVector(1976))) {
                if (!s.StartsWith(AssemblySite.RebuildVector(1991))) {
                    sSelect = AssemblySite.RebuildVector(1927) + sSelect;
                }
            }
            dFields = caseSensitive ? new Dictionary<string, int>() : new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            this.sSelect = sSelect;
            // The command gets the transaction Transaction.GetTransaction returns for this
            // connection and a 45-second timeout.
            using (var oCommand = this.oCommand = Connection.CreateCommand()) {
                oCommand.CommandText = sSelect;
                oCommand.Connection = Connection;
                oCommand.Transaction = Transaction.GetTransaction(Connection);
                oCommand.CommandTimeout = 45;
                this.oReader = oCommand.ExecuteReader();
            }
            for (int iField = 0; iField < oReader.FieldCount; iField++) {
                dFields[oReader.GetName(iField)] = iField;
            }
            // Reading here leaves the instance on the first row; read is set only after
            // construction succeeds, and Close closes the reader only when it is set.
            Read();
            this.read = true;
        }

        #region IDisposable

        public void Dispose() {
            Close();
        }
        ~RecordInterface() {
            Close();
        }
        public string select {
            get { return sSelect; }
        }

        #endregion IDisposable

        #region Get value functions

        public string this[string sField] {
            get { return GetString(sField); } 
        }

        /// <summary>
        /// Unknown names give -1 instead of throwing; with the default comparer, "ID" and "id"
        /// resolve to the same column.
        /// </summary>
        public int GetFieldIndex(string sField) {
            if (!dFields.ContainsKey(sField)) {
                return -1;
            }
            return dFields[sField];
        }
        public bool FieldExists(string FieldName) {
            return GetFieldIndex(FieldName) >= 0;
        }
        public bool FieldIsNull(int iField) {
            return oReader.IsDBNull(iField);
        }
        public bool FieldIsNull(string sField) {
            return FieldIsNull(GetFieldIndex(sField));
        }
        public string GetString(int iField) {
            return FieldIsNull(iField) ? null : oReader.GetString(iField);
        }
        /// <summary>
        /// Unlike GetString, NULL yields an empty string and any non-string value is turned into
        /// text with ToString.
        /// </summary>
        public string GetSecureString(int iField) {
            object retVal = GetField(iField);
            if (retVal != null && retVal != DBNull.Value) {
                return retVal.ToString();
            }
            return string.Empty;
        }
        public string GetString(string sField) {
            return FieldIsNull(sField) ? null : GetString(GetFieldIndex(sField));
        }
        public string GetSecureString(string sField) {
            return FieldIsNull(sField) ? "" : GetSecureString(GetFieldIndex(sField));
        }
        public object GetField(string sField) {
            int n = oReader.GetOrdinal(sField);
            if (n < 0 || oReader.IsDBNull(n))
                return DBNull.Value;
            else
                return GetField(n);
        }
        public object GetField(int iField) {
            return oReader.GetValue(iField);
        }
        public int GetInt(string sField) { 
            return GetInt(sField, 0); 
        }
        public int GetInt(string sField, int Default) {
            return FieldIsNull(sField) ? Default : GetInt(GetFieldIndex(sField), Default);
        }
        public int GetInt(int iField) {
            return GetInt(iField, 0);
        }
        /// <summary>
        /// byte and Int16 columns are widened; every other type goes through GetInt32, and NULL
        /// yields Default.
        /// </summary>
        public int GetInt(int iField, int Default) {
            if (oReader.IsDBNull(iField))
                return Default;
            else if (oReader.GetFieldType(iField) == typeof(byte))
                return oReader.GetByte(iField);
            else if (oReader.GetFieldType(iField) == typeof(Int16))
                return oReader.GetInt16(iField);
            else
                return oReader.GetInt32(iField);
        }
        public decimal GetDecimal(string sField) {
            return FieldIsNull(sField) ? 0 : GetDecimal(GetFieldIndex(sField));
        }
        /// <summary>
        /// NULL reads as 0, and a double column is cast to decimal.
        /// </summary>
        public decimal GetDecimal(int iField) {
            if (oReader.IsDBNull(iField))
                return 0;
            else if (oReader.GetFieldType(iField) == typeof(double))
                return (decimal)oReader.GetDouble(iField);
            else
                return oReader.GetDecimal(iField);
        }
        public double GetDouble(string sField) {
            return GetDouble(GetFieldIndex(sField));
        }
        public double GetDouble(int iField) {
            if (oReader.IsDBNull(iField))
                return 0;
            else if (oReader.GetFieldType(iField) == typeof(decimal))
                return Convert.ToDouble(oReader.GetDecimal(iField));
            else if (oReader.GetFieldType(iField) == typeof(float))
                return oReader.GetFloat(iField);
            else
                return oReader.GetDouble(iField);
        }
        public DateTime GetDateTime(string sField) {
            return FieldIsNull(sField) ? new DateTime(0) : GetDateTime(GetFieldIndex(sField));
        }
        /// <summary>
        /// NULL becomes a DateTime of zero ticks, equal to DateTime.MinValue.
        /// </summary>
        public DateTime GetDateTime(int iField) {
            return oReader.IsDBNull(iField) ? new DateTime(0) : oReader.GetDateTime(iField);
        }
        public bool GetBool(string sField) {
            return FieldIsNull(sField) ? false : GetBool(GetFieldIndex(sField));
        }
        public bool GetBool(int iField) {
            return oReader.IsDBNull(iField) ? false : oReader.GetBoolean(iField);
        }
        #endregion Get value functions

        /// <summary>
        /// Once the end has been seen, _eof stays true and the reader is not asked again.
        /// </summary>
        public bool Read() {
            if (_eof) return false;
            return (_eof = !oReader.Read()) == false;
        }

        public void Close() {
            if (read) {
                if (!oReader.IsClosed) 
                    oReader.Close();
            }
            if (oCommand != null) {
                oCommand.Dispose();
                oCommand = null;
            }
        }
        Dictionary<string, MemberInfo> members;
        /// <summary>
        /// The member-to-column map is built from the first object's type and cached, so one
        /// instance should fill objects of one type. Only members whose name matches a column are
        /// kept, keyed by the column's spelling in the result; a NULL column or a conversion giving
        /// null leaves the member's current value.
        /// </summary>
        public void ReadRecord(object o, bool preferSerialize = false, bool acceptDefault = true) {
            if (o == null || Eof) 
                return;
            if (members == null) {
                members = new Dictionary<string, MemberInfo>();
                foreach (MemberInfo mi in ReflectUti.EnumFields(o.GetType(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, true)) {
                    if (ReflectUti.HasAttribute<NoSerializeAttribute>(mi)) continue;
                    string name = ReflectUti.Name(mi, null, acceptDefault, preferSerialize);
                    if (name == null) continue;
                    int index = this.GetFieldIndex(name);
                    if (index < 0) continue;
                    members[this.GetFieldName(index)] = mi;
                }
            }
            foreach (var kvp in members) {
                var fieldName = kvp.Key;
                var mi = kvp.Value;
                var fieldValue = this.GetField(fieldName);
                var convertedValue = ReflectUti.ConvertTo(fieldValue, ReflectUti.FieldType(mi));
                if (convertedValue != DBNull.Value && convertedValue != null)
                    ReflectUti.SetValue(mi, o, convertedValue);
            }
        }
        /// <summary>
        /// Fills o from the first row only and returns false, leaving o unchanged, when no row
        /// comes back.
        /// </summary>
        public static bool ReadRecord(string sql, object o, System.Data.Common.DbConnection connection) {
            using (RecordInterface ri = new RecordInterface(sql, connection)) {
                if (ri.Eof)
                    return false;
                ri.ReadRecord(o, true, true);
            }
            return true;
        }
        /// <summary>
        /// Each row becomes a new T from ReflectUti.Create, filled through its RecordReader; the
        /// foreach also closes the reader when it finishes.
        /// </summary>
        public static List<T> ReadRecords<T>(string sql, System.Data.Common.DbConnection connection) {
            List<T> recordList = new List<T>();
            using (RecordInterface ri = new RecordInterface(sql, connection)) {
                foreach (var record in ri) {
                    var rec = (T)ReflectUti.Create(typeof(T));
                    record.GetRecord(rec, true);
                    recordList.Add(rec);
                }
            }
            return recordList;
        }
        public bool Eof {
            get { return this._eof; }
        }
        public int FieldCount {
            get { return this.oReader.VisibleFieldCount; }
        }
        public IEnumerable<string> fields {
            get { 
                for(int i = 0; i < this.oReader.VisibleFieldCount; ++i) 
                    yield return this.oReader.GetName(i);
            }
        }
        public string GetFieldName(int Index) {
            return this.oReader.GetName(Index);
        }
        public System.Type GetFieldType(int Index) {
            return oReader.GetFieldType(Index);
        }
        /// <summary>
        /// Tries FieldName plus the culture's upper-case two-letter language first, e.g. "Name"
        /// under a German culture tries "NameDE". If empty, the plain column is used, and if that
        /// is empty too and the language differs from the fallback code at offset 1971, the column
        /// with that suffix is tried.
        /// </summary>
        public string GetLocalizedField(string FieldName) {
            string sLang = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
            if (FieldExists(FieldName + sLang)) {
                string s = GetString(FieldName + sLang);
                if (!StringUti.IsNull(s))
                    return s;
            }
            string retVal = GetSecureString(FieldName);
            if (StringUti.IsNull(retVal)) {
                if (sLang != AssemblySite.RebuildVector(1971)) {
                    if (FieldExists(FieldName + AssemblySite.RebuildVector(1971))) {
                        retVal = GetString(FieldName + AssemblySite.RebuildVector(1971));
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Builds the query from the string-table pieces at offsets 1927 and 1906 around the
        /// enclosed table name and the id.
        /// </summary>
        public static T ReadRecord<T>(string tableName, int id, System.Data.Common.DbConnection connection, bool preferSerialize = true) where T : class {
            return ReadRecord<T>(AssemblySite.RebuildVector(1927) + SqlUti.Enclose(connection, tableName) + AssemblySite.RebuildVector(1906) + id.ToString(), connection, preferSerialize);
        }
        /// <summary>
        /// Returns null when no row comes back. Values are not converted here: a member is set only
        /// when the value's runtime type equals the member type exactly, and NULL columns are
        /// skipped.
        /// </summary>
        public static T ReadRecord<T>(string sql, System.Data.Common.DbConnection connection, bool preferSerialize = true) where T: class {
            using (RecordInterface ri = new RecordInterface(sql, connection)) {
                if (ri.Eof)
                    return null;
                var record = ReflectUti.Create(typeof(T)) as T;
                foreach (var mi in ReflectUti.EnumFields(typeof(T), BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, false)) {
                    if (ReflectUti.HasAttribute<NoSerializeAttribute>(mi)) continue;
                    string name = ReflectUti.Name(mi, null, true, preferSerialize);
                    int index = ri.GetFieldIndex(name);
                    if (index < 0) continue;
                    object fieldValue = ri.GetField(index);
                    if (fieldValue == DBNull.Value) continue;
                    if (ReflectUti.FieldType(mi) != fieldValue.GetType()) continue;
                    ReflectUti.SetValue(mi, record, fieldValue);
                   }
                return record;
            }
        }
        /// <summary>
        /// Null once past the last row, otherwise a RecordReader over the current row.
        /// </summary>
        public RecordReader recordReader {
            get {
                return this.Eof ? null : new RecordReader(this);
            }
        }
        /// <summary>
        /// The reader advances only after the consumer returns for each row, and Close runs only if
        /// enumeration reaches the end; breaking out early leaves the reader open until Dispose.
        /// </summary>
        public IEnumerator<RecordReader> GetEnumerator()  {
            if (!this.Eof)  {
                while (!this.Eof) {
                    yield return new RecordReader(this);
                    this.Read();
                }
            }
            this.Close();
            yield break;
        }

        /// <summary>
        /// Yields at most the current row and then closes the reader.
        /// </summary>
        public IEnumerable<RecordReader> first {
            get {
                if (!Eof)
                    yield return new RecordReader(this);
                Close();
                yield break;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
