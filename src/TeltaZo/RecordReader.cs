/*
 * Reads the current record of a RecordInterface cursor, either into an object, into a
 * name-to-value dictionary, or field by field as typed values. Each overload taking a field name
 * resolves it with GetFieldIndex and hands the index to the index-based overload. Most typed
 * getters first ask FieldIsNull and return a caller-chosen default for null fields, so the
 * cursor's typed read runs only on non-null values. Object loading lets ReadRecord fill the
 * instance, then runs its after-load hook.
 */
using TeltaZo;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace TeltaZo
{
    public class RecordReader
    {
        /// <summary>
        /// Set once by the internal constructor; every read goes through it, so the reader always
        /// reflects the cursor's current position.
        /// </summary>
        RecordInterface recordInterface;
        internal RecordReader(RecordInterface recordInterface)
        {
            this.recordInterface = recordInterface;
        }

        public RecordInterface ri { get { return recordInterface; } }

        /// <summary>
        /// ReadRecord fills the object first, so the hook sees loaded values. An object
        /// implementing both interfaces only gets the IAfterLoadDb hook, because of the early
        /// return.
        /// </summary>
        public void GetRecord(object o, bool preferSerialize = false)
        {
            ri.ReadRecord(o, preferSerialize, false);
            IAfterLoadDb afterLoad = o as IAfterLoadDb;
            if (afterLoad != null)
            {
                afterLoad.OnAfterLoad();
                return;
            }
            var afterLoadSer = o as ISerializable_AfterLoad;
            if (afterLoadSer != null)
            {
                afterLoadSer.OnAfterLoad();
            }
        }

        /// <summary>
        /// Creates T through ReflectUti.Create rather than new(), so T needs no public
        /// parameterless constructor, then runs the same fill-and-hook path.
        /// </summary>
        public T GetRecord<T>(bool preferSerialize = false)
        {
            T record = (T)ReflectUti.Create(typeof(T));
            this.GetRecord(record, preferSerialize);
            return record;
        }


        /// <summary>
        /// Returns null instead of an empty dictionary when the cursor is past the end; otherwise
        /// keys follow ri.fields.
        /// </summary>
        public Dictionary<string, object> GetRecord()
        {
            if (ri.Eof) return null;
            Dictionary<string, object> info = new Dictionary<string, object>();
            foreach (string fld in ri.fields)
            {
                info[fld] = ri.GetField(fld);
            }
            return info;
        }

        /// <summary>
        /// Unlike GetRecord&lt;T&gt;, passes true as the third ReadRecord argument and runs no
        /// after-load hook.
        /// </summary>
        public T Read<T>() where T:new()
        {
            T obj = new T();
            ri.ReadRecord(obj, false, true);
            return obj;
        }

        public int GetFieldAsInt(int iField, int defaultValue = 0)
        {
            if (FieldIsNull(iField)) return defaultValue;
            // Even a non-null field can read as the Defs null value, which also yields
            // defaultValue.
            if (!Defs.IsNull(ri.GetInt(iField))) return ri.GetInt(iField);
            else return defaultValue;
        }
        public int GetFieldAsInt(String sFieldName, int defaultValue = 0)
        {
            return GetFieldAsInt(ri.GetFieldIndex(sFieldName), defaultValue);
        }

        public bool GetFieldAsBool(int iField, bool defaultValue = false)
        {
            if (FieldIsNull(iField)) return defaultValue;
            return ri.GetBool(iField);
        }
        public bool GetFieldAsBool(String sFieldName, bool defaultValue = false)
        {
            return GetFieldAsBool(ri.GetFieldIndex(sFieldName), defaultValue);
        }

        public DateTime GetFieldAsDateTime(int iField, bool isUtc = false)
        {
            // A null field returns Defs.Null cast to DateTime, not a default parameter.
            if (FieldIsNull(iField)) return (DateTime)Defs.Null;
            DateTime dt = ri.GetDateTime(iField);
            // Only relabels the Kind: a value with 10:00 Unspecified becomes 10:00 Utc with the
            // same ticks; Local values are left as they are.
            if (isUtc && dt.Kind == DateTimeKind.Unspecified)
                dt = new DateTime(dt.Ticks, DateTimeKind.Utc);

            return dt;
        }
        /// <param name="isUtc">se vero e il valore non ha un Kind specificato lo marca come DateTimeKind.Utc</param>
        public DateTime GetFieldAsDateTime(String sFieldName, bool isUtc = false)
        {
            return GetFieldAsDateTime(ri.GetFieldIndex(sFieldName), isUtc);
        }
        #region  Altre funzioni utili
        public String GetFieldAsString(int iField)
        {
            // No FieldIsNull check here; null handling is whatever ri.GetString does.
            return ri.GetString(iField);
        }
        public String GetFieldAsString(String sFieldName)
        {
            return GetFieldAsString(ri.GetFieldIndex(sFieldName));
        }
        public String GetLocalizedField(String sFieldName)
        {
            return ri.GetLocalizedField(sFieldName);
        }

        /// <summary>
        /// decimal.MaxValue as default lets callers spot a null field without a nullable type.
        /// </summary>
        public decimal GetFieldAsDecimal(int iField, decimal defaultValue = decimal.MaxValue)
        {
            if (FieldIsNull(iField)) return defaultValue;
            return ri.GetDecimal(iField);
        }

        public decimal GetFieldAsDecimal(String sFieldName, decimal defaultValue = decimal.MaxValue)
        {
            return GetFieldAsDecimal(ri.GetFieldIndex(sFieldName), defaultValue);
        }

        /// <summary>
        /// NaN marks a null field; test it with double.IsNaN, since NaN never equals itself.
        /// </summary>
        public double GetFieldAsDouble(int iField, double defaultValue = Double.NaN)
        {
            if (FieldIsNull(iField)) return defaultValue;
            return ri.GetDouble(iField);
        }
        
        public double GetFieldAsDouble(String sFieldName, double defaultValue = Double.NaN)
        {
            return GetFieldAsDouble(ri.GetFieldIndex(sFieldName), defaultValue);
        }

        public bool FieldIsNull(int iField)
        {
            return ri.FieldIsNull(iField);
        }
        public bool FieldIsNull(String sFieldName)
        {
            return FieldIsNull(ri.GetFieldIndex(sFieldName));
        }

        public object GetField(int iField)
        {
            return ri.GetField(iField);
        }
        public object GetField(string sFieldName)
        {
            return ri.GetField(ri.GetFieldIndex(sFieldName));
        }



        public object this[int Index] { get { return ri.GetField(Index); } }
        /// <summary>
        /// Passes the name straight to the cursor's name-based GetField, while GetField(string)
        /// above resolves the index first.
        /// </summary>
        public object this[string FieldName] { get { return ri.GetField(FieldName); } }

        #endregion
    }
}
