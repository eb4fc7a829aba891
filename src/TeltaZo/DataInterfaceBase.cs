/*
 * Binds a database table, or a reflected class, to groups of controls of type T. It moves values
 * between objects, those controls and an in-memory Record buffer, then writes the buffer back with
 * parameterized INSERT or UPDATE statements. The schema (dtSchema) is built once, either from the
 * database through _sql or from the public and non-public instance members of an object or type.
 * Subclasses implement MakeFields to fill vField, which maps column names to their controls.
 * Nearly every public operation calls MakeFields first and then relies on vField being non-null.
 * Populate pushes values into controls; Save and GetRecord pull them into a Record, whose Insert,
 * Update or Save run the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace TeltaZo
{
	/// <summary>
	/// T is the control type kept in each FieldInfo.vEdits. Behaviour per control is chosen by
	/// testing it against interfaces such as IRDataField, IRWDataField, IHasModified and
	/// INumericField.
	/// </summary>
	public abstract class DataInterfaceBase<T> : IDisposable where T : class
	{
		/// <summary>
		/// Name used in generated SQL. It can differ from _internalName when the constructor
		/// receives a bare table name as sql.
		/// </summary>
		private string _tableName;
		private string _internalName;
		/// <summary>
		/// SELECT used to read the schema from the database. It stays null for the reflection-based
		/// constructor.
		/// </summary>
		private string _sql;
		protected T parent;
		/// <summary>
		/// Built lazily by MakeSchema and reused afterwards. HasField and every Record lookup
		/// depend on it.
		/// </summary>
		protected DataTable dtSchema;
		/// <summary>
		/// Column name to bound controls. It is filled by the subclass's MakeFields.
		/// </summary>
		protected Dictionary<string, FieldInfo> vField;
		private DbConnection _conn;
		/// <summary>
		/// Type reflected for the schema when no object instance is supplied.
		/// </summary>
		private Type _classType;

		public DataInterfaceBase(string tableName, DbConnection connection) : this(tableName, null, default(T), connection)
		{
		}

		public DataInterfaceBase(string tableName, string sql, DbConnection connection) : this(tableName, sql, default(T), connection)
		{
		}

		public bool forceEnglish = true;
		/// <summary>
		/// Passed to ReflectUti.Name when member names are resolved. Populate(RecordInterface) sets
		/// it to false for the rest of this instance's life.
		/// </summary>
		public bool preferSerialize = true;

		/// <summary>
		/// How sql is read: when StringUti.IsNull reports it empty, the query is SELECT * from
		/// tableName. When it has no space, it is a table name. For example, tableName "Orders"
		/// with sql "OrdersView" makes _tableName "OrdersView" while internalName stays "Orders".
		/// Anything else is used verbatim as the schema query.
		/// </summary>
		protected DataInterfaceBase(string tableName, string sql, T parent, DbConnection connection)
		{
			this.parent = parent;
			_internalName = tableName;
			_tableName = tableName;
			_conn = connection;
			if (StringUti.IsNull(sql))
				_sql = @"SELECT * FROM " + SqlUti.SurroundField(tableName, connection);
			else if (!sql.Contains(" "))
			{
				_tableName = sql;
				_sql = @"SELECT * FROM " + SqlUti.SurroundField(sql, connection);
			}
			else
				_sql = sql;
		}

		/// <summary>
		/// Reflection-only setup with no connection, so MakeSchema builds columns from objectType
		/// instead of querying a database.
		/// </summary>
		protected DataInterfaceBase(string tableName, T parent, Type objectType)
		{
			this.parent = parent;
			_internalName = tableName;
			_tableName = tableName;
			_sql = null;
			_classType = objectType;
		}

		/// <summary>
		/// Only drops references; the connection itself is not closed here.
		/// </summary>
		public virtual void Dispose()
		{
			dtSchema = null;
			vField = null;
			_conn = null;
			parent = null;
		}

		public string internalName { get { return _internalName; } set { _internalName = value; } }
		public string tableName { get { return _tableName; } set { _tableName = value; } }

		public bool HasField(string fieldName)
		{
			// Returns false until the schema has been built.
			return dtSchema == null ? false : dtSchema.Columns.Contains(fieldName);
		}

		/// <summary>
		/// o is the object about to be shown, so the schema can follow its runtime type.
		/// </summary>
		protected abstract void MakeFields(object o = null);

		/// <summary>
		/// Hook called for each IRDataField control during Populate(object). enable is true when a
		/// source object was given and false when it was null.
		/// </summary>
		protected virtual void OnAutoEnable(T control, bool enable, IRDataField df)
		{
		}

		/// <summary>
		/// Hook used by ClearFields for controls that are not IRDataField.
		/// </summary>
		protected virtual void ClearField(T control)
		{
		}
		
		/// <summary>
		/// Hook used by FillRecord to read controls that are not IRDataField. Returning null leaves
		/// that column out of the record.
		/// </summary>
		protected virtual object GetValue(T control)
		{
			return null;
		}

		protected virtual void SetValue(T control, object value)
		{
		}

		public void Init()
		{
			MakeFields(null);
		}

		/// <summary>
		/// Only controls implementing IRWDataField are affected; other controls are left as they
		/// are.
		/// </summary>
		public void Enable(bool Enable)
		{
			MakeFields();

			foreach (var kv in vField)
				foreach (T edit in kv.Value.vEdits)
				{
					IRWDataField df = edit as IRWDataField;
					if (df != null)
						df.Enabled = Enable;
				}
		}

		/// <summary>
		/// func is evaluated once per writable control, and its result becomes that control's
		/// Enabled state.
		/// </summary>
		public void Enable(Func<IRWDataField, bool> func)
		{
			MakeFields();

			foreach (var kv in vField)
				foreach (T edit in kv.Value.vEdits)
				{
					IRWDataField df = edit as IRWDataField;
					if (df != null)
						df.Enabled = func(df);
				}
		}

		/// <summary>
		/// Builds the schema once. With no object and no class type, it asks the database through
		/// _sql. If there is no connection either, dtSchema stays null and the next call tries
		/// again. Otherwise it reflects over o's runtime type, or over _classType when o is null.
		/// </summary>
		protected void MakeSchema(object o = null)
		{
			if (dtSchema != null)
				return;

			if (o == null && _classType == null)
			{
				if (_conn != null)
					dtSchema = SqlUti.GetTableSchema(tableName, _sql, _conn);
				
				return;
			}

			dtSchema = new DataTable();
			MakeSchemaClass(o, o == null ? _classType : o.GetType(), null);
		}

		/// <summary>
		/// Recursive reflection walk. Basic-typed members become columns with their declared type;
		/// when two members resolve to the same name, the first one is kept. At nested levels
		/// (prefix non-null) only members with Serialize, Visible or Name attributes count, and
		/// hidden ones are always skipped. Non-basic members carrying one of those attributes are
		/// walked with the prefix name + '_'. The walk uses the member's current value when o is
		/// given, otherwise its declared type.
		/// </summary>
		protected void MakeSchemaClass(object o, Type objectType, string prefix)
		{
			foreach (MemberInfo m in ReflectUti.EnumFields(objectType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy, true))
			{
				if (prefix != null && !ReflectUti.HasAttribute<SerializeAttribute>(m) && !ReflectUti.HasAttribute<VisibleAttribute>(m) && !ReflectUti.HasAttribute<NameAttribute>(m))
					continue;

				if (ReflectUti.HasAttribute<VisibleAttribute>(m))
					if (!ReflectUti.Attribute<VisibleAttribute>(m).visible)
						continue;

				if (ReflectUti.HasAttribute<SerializeAttribute>(m))
					if (!ReflectUti.Attribute<SerializeAttribute>(m).visible)
						continue;
				
				var name = ReflectUti.Name(m, prefix, false, preferSerialize);
				if (StringUti.IsNull(name))
					continue;

				if (!ReflectUti.HasAttribute<NoSerializeAttribute>(m))
				{
					if (IsBasicType(ReflectUti.FieldType(m)))
					{
						if (dtSchema.Columns.Contains(name) || (!ReflectUti.HasAttribute<NameAttribute>(m) && ReflectUti.HasAttribute<VisibleAttribute>(m) && !ReflectUti.Attribute<VisibleAttribute>(m).visible))
							continue;

						DataColumn col = new DataColumn();
						col.ColumnName = name;
						col.DataType = ReflectUti.FieldType(m);
						dtSchema.Columns.Add(col);
						continue;
					}
				}

				if (!IsBasicType(ReflectUti.FieldType(m)) && (ReflectUti.HasAttribute<NameAttribute>(m) || ReflectUti.HasAttribute<SerializeAttribute>(m) || ReflectUti.HasAttribute<VisibleAttribute>(m)))
				{
					object oi = o != null ? ReflectUti.GetValue(m, o) : null;
					MakeSchemaClass(oi, oi != null ? oi.GetType() : ReflectUti.FieldType(m), name + '_');
				}
			}
		}

		/// <summary>
		/// Types stored as a single column. Nullable&lt;T&gt; is not primitive, so nullable members
		/// are not basic and are treated like nested objects.
		/// </summary>
		internal static bool IsBasicType(Type t)
		{
			return t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Color) || t.IsEnum || t == typeof(Angle) || (t.IsPrimitive && (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(Nullable<>)));
		}

		/// <summary>
		/// Prepends a comma to both lists, so callers either strip the first character or append
		/// the lists after the identity column. value is a parameter name here, not data.
		/// </summary>
		private void AppendField(string fieldName, object value, ref string sqlFields, ref string sqlValues)
		{
			sqlFields += ",";
			sqlValues += ",";
			sqlFields += SqlUti.SurroundField(fieldName, _conn);
			sqlValues += (value != null && value != DBNull.Value ? value : "null").ToString();
		}

		/// <summary>
		/// Fills controls directly from the current row, matched by vField key. Reaching Eof clears
		/// every control instead.
		/// </summary>
		public void Populate(RecordInterface ri)
		{
			preferSerialize = false;
			MakeFields(null);
			if (!ri.Eof)
			{
				PopulateBasicTypes(ri, vField);
			}
			else
			{
				ClearFields();
			}
		}

		/// <summary>
		/// A null o uses _classType, so controls are still visited but only receive
		/// OnAutoEnable(false).
		/// </summary>
		public void Populate(object o, Dictionary<object, double> vScale = null)
		{
			MakeFields(o);
			
			Type t = o == null ? _classType : o.GetType();
			PopulateClass(t, o, vField, vScale);
		}

		/// <summary>
		/// Mirrors the filters in MakeSchemaClass. For each basic member with an entry in vEdits,
		/// it writes the member value into each IRDataField control bound to that name. Change
		/// events are suspended during the write and resumed in finally. IHasModified controls are
		/// reset to unmodified, so FillRecord without forceSave will skip them until the user edits
		/// them.
		/// </summary>
		private void PopulateClass(Type objectType, object o, Dictionary<string, FieldInfo> vEdits, Dictionary<object, double> vScale = null, string prefix = null)
		{
			if (objectType == null)
				return;

			foreach (MemberInfo m in ReflectUti.EnumFields(objectType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy, true))
			{
				if (prefix != null && !ReflectUti.HasAttribute<NameAttribute>(m) && !ReflectUti.HasAttribute<SerializeAttribute>(m) && !ReflectUti.HasAttribute<VisibleAttribute>(m))
					continue;

				if (ReflectUti.HasAttribute<VisibleAttribute>(m))
					if (!ReflectUti.Attribute<VisibleAttribute>(m).visible)
						continue;

				if (ReflectUti.HasAttribute<SerializeAttribute>(m))
					if (!ReflectUti.Attribute<SerializeAttribute>(m).visible)
						continue;
				
				var name = ReflectUti.Name(m, prefix, false, preferSerialize);
				if (StringUti.IsNull(name))
					continue;

				if (!ReflectUti.HasAttribute<NoSerializeAttribute>(m))
				{
					if (IsBasicType(ReflectUti.FieldType(m)))
					{
						if (ReflectUti.HasAttribute<VisibleAttribute>(m) && !ReflectUti.Attribute<VisibleAttribute>(m).visible)
							continue;

						if (!vEdits.ContainsKey(name))
							continue;

						FieldInfo fi = vEdits[name];
						// True for every basic type other than string, enum and Color. Only these
						// values go through the decimal rounding below.
						bool forDigits = (ReflectUti.FieldType(m) != typeof(string) && !ReflectUti.FieldType(m).IsEnum && ReflectUti.FieldType(m) != typeof(Color));

						foreach (T control in fi.vEdits)
						{
							IRDataField df = control as IRDataField;
							if (df == null)
								continue;

							ScaleAttribute sa = ReflectUti.Attribute<ScaleAttribute>(m);
							SerializeAttribute sz = ReflectUti.Attribute<SerializeAttribute>(m);

							if (o != null)
							{
								object value;
								try
								{
									if (df is ICanSuspendChangeEvent)
										((ICanSuspendChangeEvent)df).SuspendChangedEvent();

									object memberValue = ReflectUti.GetValue(m, o);
									IHasDefault hasDefault = control as IHasDefault;
									if (hasDefault != null && !StringUti.IsNull(hasDefault.FieldNameDefaultValue))
									{
										string defaultFieldName = hasDefault.FieldNameDefaultValue;
										// FieldNameDefaultValue may carry the current nested
										// prefix. It is stripped because the lookup runs on
										// objectType, which holds unprefixed members.
										string memberName = StringUti.IsNull(prefix) ? defaultFieldName : defaultFieldName.StartsWith(prefix) ? defaultFieldName.Substring(prefix.Length) : defaultFieldName;
										var defaultMember = ReflectUti.FindField(objectType, memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
										if (defaultMember != null)
										{
											object defaultValue = ReflectUti.GetValue(defaultMember, o);
											if (defaultValue != null)
												hasDefault.defaultFieldValue = defaultValue;
										}
									}

									if (!ReflectUti.IsNull(memberValue))
									{
										// First scaling step, driven by the member's
										// ScaleAttribute and vScale.
										value = MathUti.ScaleValue(memberValue, sa, vScale);

										if (forDigits)
										{
											if (sz != null)
											{
												if (!ReflectUti.IsNull(sz.decimals))
													value = MathUti.Round(SqlUti.GetValueAsReal(value), MathUti.ScaleDecimals(sz.decimals.Value, sa, vScale));
											}
											if (df is INumericField)
											{
												INumericField inf = df as INumericField;
												string unit = inf.unit;
												int si = inf.decimalsCount;
												if (unit != null)
													value = MathUti.Round((double)MathUti.ScaleValue(SqlUti.GetValueAsReal(memberValue), unit, vScale), MathUti.ScaleDecimals(si, unit, vScale));
												else if (!Defs.IsNull(si))
													value = MathUti.Round(SqlUti.GetValueAsDecimal(value), si);
											}
										}

										df.DataValue = value;
									}
									else
									{
										df.DataValue = null;
									}
									IHasModified ih = control as IHasModified;
									if (ih != null)
									{
										ih.modified = false;
									}
								}
								finally
								{
									if (df is ICanSuspendChangeEvent)
										((ICanSuspendChangeEvent)df).ResumeChangedEvent();
								}
								OnAutoEnable(control, true, df);
							}
							else
							{
								OnAutoEnable(control, false, df);
							}
						}
					}
				}

				// Unlike MakeSchemaClass, recursion here requires Serialize or Name; Visible alone
				// is not enough.
				if (!IsBasicType(ReflectUti.FieldType(m)) && (ReflectUti.HasAttribute<SerializeAttribute>(m) || ReflectUti.HasAttribute<NameAttribute>(m)))
				{
					object oi = o != null ? ReflectUti.GetValue(m, o) : null;
					PopulateClass(oi != null ? oi.GetType() : ReflectUti.FieldType(m), oi, vEdits, vScale, name + '_');
				}
			}
		}
		
		/// <summary>
		/// Copies record fields into o's members by resolved name, one level deep. Members without
		/// a field, or whose field is null or DBNull, are left unchanged.
		/// </summary>
		public void Populate(RecordInterface ri, object o)
		{
			if (o == null)
				return;
			foreach (MemberInfo m in ReflectUti.EnumFields(o.GetType(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy, true))
			{
				var name = ReflectUti.Name(m, null, false, preferSerialize);
				if (StringUti.IsNull(name))
					continue;
				if (!ri.FieldExists(name))
					continue;
				object value = ri.GetField(name);
				if (value == null || value == DBNull.Value)
					continue;
				ReflectUti.SetValue(m, o, value);
			}
		}

		/// <summary>
		/// Reads one value per bound column and assigns it unconverted to each IRDataField control.
		/// </summary>
		void PopulateBasicTypes(RecordInterface ri, Dictionary<string, FieldInfo> vEdits)
		{
			if (vEdits == null)
				return;
			foreach (var kv in vEdits)
			{
				object oValue = ri.GetField(kv.Key);
				foreach (T control in kv.Value.vEdits)
				{
					if (control is IRDataField)
						((IRDataField)control).DataValue = oValue;
				}
			}
		}

		public void ClearFields()
		{
			MakeFields();

			foreach (var kv in vField)
				foreach (T control in kv.Value.vEdits)
					if (control is IRDataField)
						((IRDataField)control).DataValue = null;
					else
						ClearField(control);
		}

		/// <summary>
		/// The record is built by GetRecord, so with a connection every control is written,
		/// whatever its modified state.
		/// </summary>
		public void Update(int Id, Dictionary<object, double> vScale = null)
		{
			MakeFields();
			UpdateFields(Id, vField, vScale, false);
		}

		public int Insert(Dictionary<object, double> vScale = null)
		{
			MakeFields();
			return InsertFields(vField, vScale, false);
		}

		/// <summary>
		/// forceSave is honoured only when there is no connection. With a connection, FillRecord
		/// always runs with forceSave true.
		/// </summary>
		public void Save(Record r, Dictionary<object, double> vScale = null, bool forceSave = false)
		{
			MakeFields();
			FillRecord(r, vField, vScale, _conn == null ? forceSave : true);
		}

		/// <summary>
		/// Converts each control's value to its column's DataType and stores it in record. Controls
		/// that are not IRWDataField, ignorable, or unmodified (unless forceSave) are skipped. A
		/// numeric control's unit is used only when vScale is given and the unit is non-empty; it
		/// converts back to storage units (the true argument) before rounding. Null or DBNull
		/// always becomes DBNull. Column types without a branch below are not set.
		/// </summary>
		private void FillRecord(Record record, Dictionary<string, FieldInfo> vEdits, Dictionary<object, double> vScale, bool forceSave = false)
		{
			if (vEdits == null)
				return;

			foreach (FieldInfo fi in vEdits.Values)
			{
				foreach (T control in fi.vEdits)
				{
					if (control is IRDataField)
					{
						IRWDataField df = control as IRWDataField;
						if (df == null)
							continue;
						if (df is IRWIgnorable && ((IRWIgnorable)df).mustIgnore)
							continue;
						if (!forceSave && control is IHasModified && !((IHasModified)control).modified)
							continue;

						INumericField nf = vScale != null ? df as INumericField : null;
						if (nf != null && StringUti.IsNull(nf.unit))
							nf = null;

						object value = df.DataValue;
						Type type = fi.Field.DataType;
						string column = fi.Field.ColumnName;

						if (value == null || value == DBNull.Value)
							record.Set(column, DBNull.Value);
						else if (type == typeof(string))
							record.Set(column, value.ToString());
						else if (type == typeof(int))
							record.Set(column, StringUti.IsNull(value.ToString()) ? DBNull.Value : (object)SqlUti.GetValueAsInt(value, 0));
						else if (type == typeof(long))
							record.Set(column, StringUti.IsNull(value.ToString()) ? DBNull.Value : (object)SqlUti.GetValueAsLong(value, 0L));
						else if (type == typeof(decimal))
							record.Set(column, nf == null ? SqlUti.GetValueAsDecimal(value) : MathUti.Round((decimal)MathUti.ScaleValue(SqlUti.GetValueAsReal(value, 0d), nf.unit, vScale, true), nf.decimalsCount));
						else if (type == typeof(double))
							record.Set(column, nf == null ? SqlUti.GetValueAsReal(value, 0d) : MathUti.Round((double)MathUti.ScaleValue(SqlUti.GetValueAsReal(value, 0d), nf.unit, vScale, true), nf.decimalsCount));
						else if (type == typeof(float))
							record.Set(column, nf == null ? (float)SqlUti.GetValueAsReal(value, 0d) : (float)MathUti.Round((double)MathUti.ScaleValue(SqlUti.GetValueAsReal(value, 0d), nf.unit, vScale, true), nf.decimalsCount));
						else if (type == typeof(bool))
							record.Set(column, SqlUti.GetValueAsBool(value));
						else if (type == typeof(DateTime))
							record.Set(column, SqlUti.GetValueAsDateTime(value));
						else if (type == typeof(TimeSpan))
							record.Set(column, TimeSpan.FromTicks(SqlUti.GetValueAsDateTime(value).Ticks));
						else if (type == typeof(Angle))
						{
							// Angles are stored as degrees, and a null Angle becomes NaN. Any
							// other value is wrapped in a new Angle in degrees.
							if (value is Angle)
							{
								Angle angle = (Angle)value;
								object deg;
								if (angle.IsNull())
									deg = double.NaN;
								else if (nf != null)
									deg = MathUti.ScaleValue(angle.deg, nf.unit, vScale, true);
								else
									deg = angle.deg;
								record.Set(column, deg);
							}
							else
								record.Set(column, new Angle(nf == null ? SqlUti.GetValueAsReal(value, 0d) : (double)MathUti.ScaleValue(SqlUti.GetValueAsReal(value, 0d), nf.unit, vScale, true), Angle.Deg));
						}
						else if (type == typeof(Color))
							record.Set(column, SqlUti.GetValueAsColor(value));
						else if (type.IsEnum)
						{
							// Accepts either an enum name or an enum value. A conversion failure
							// is swallowed, so the column stays unset.
							try
							{
								record.Set(column, ReflectUti.EnumFromName(type, value is string ? value.ToString() : ReflectUti.ToName((Enum)value, true), false, false));
							}
							catch
							{
							}
						}
					}
					else
					{
						// Path for controls outside IRDataField, using the GetValue hook. Only
						// string, int, decimal, double and float columns are handled.
						object value = GetValue(control);
						if (value == null)
							continue;

						Type type = fi.Field.DataType;
						string column = fi.Field.ColumnName;

						if (type == typeof(string))
							record.Set(column, value);
						else if (type == typeof(int))
							record.Set(column, SqlUti.GetValueAsInt(value, 0));
						else if (type == typeof(decimal))
							record.Set(column, SqlUti.GetValueAsDecimal(value));
						else if (type == typeof(double))
							record.Set(column, SqlUti.GetValueAsReal(value, 0d));
						else if (type == typeof(float))
							record.Set(column, (float)SqlUti.GetValueAsReal(value, 0d));
					}
				}
			}
		}

		private void UpdateFields(int id, Dictionary<string, FieldInfo> vEdits, Dictionary<object, double> vScale, bool forceSave = false)
		{
			// GetRecord already fills the record through Save. This second FillRecord pass writes
			// the controls again with forceSave false before the UPDATE runs.
			using (Record record = GetRecord((object)null, false))
			{
				FillRecord(record, vEdits, vScale, forceSave);
				record.Update(id);
			}
		}

		private int InsertFields(Dictionary<string, FieldInfo> vEdits, Dictionary<object, double> vScale, bool forceSave = false)
		{
			using (Record record = GetRecord((object)null, false))
			{
				FillRecord(record, vEdits, vScale, forceSave);
				// Passing 0 asks Record.Insert to pick or obtain a new id, which it returns.
				return record.Insert(0);
			}
		}

		public void DeleteRow(int Id)
		{
			// Deletes by a column literally named ID, regardless of the identity column found in
			// the schema.
			SqlUti.ExecuteCommand(@"DELETE FROM " + SqlUti.SurroundField(tableName, _conn) + @" WHERE ID=" + Id.ToString(), _conn, int.MaxValue);
		}

		public Record GetRecord(object o = null, bool forceSave = false)
		{
			return GetRecord(o, null, forceSave);
		}

		public Record GetRecord(Dictionary<object, double> vScale, bool forceSave = false)
		{
			return GetRecord(null, vScale, forceSave);
		}

		/// <summary>
		/// MakeSchema(o) runs before the Record constructor calls MakeFields(null), so an
		/// object-based schema follows o's runtime type. The returned record is already filled from
		/// the controls.
		/// </summary>
		public Record GetRecord(object o, Dictionary<object, double> vScale, bool forceSave = false)
		{
			MakeSchema(o);
			Record record = new Record(this);
			Save(record, vScale, forceSave);
			return record;
		}

		/// <summary>
		/// A null value adds nothing, so that column is left out of the INSERT. fieldName is
		/// expected to name a schema column.
		/// </summary>
		private void WriteParameterValue(DbCommand cmd, string fieldName, object value, ref string sqlFields, ref string sqlValues)
		{
			if (value == null)
				return;

			DataColumn col = dtSchema.Columns[fieldName];
			SqlUti.AddParameter(cmd, col, value);
			AppendField(fieldName, SqlUti.ParameterName(col.ColumnName, _conn), ref sqlFields, ref sqlValues);
		}

		/// <summary>
		/// One schema column plus every control bound to it; several controls may share one column.
		/// </summary>
		protected class FieldInfo
		{
			public DataColumn Field;
			public List<T> vEdits = new List<T>();
		}

		/// <summary>
		/// Pending column values for one row, checked against the parent's schema. Insert and
		/// Update consume the buffer and clear it only after their SQL has run.
		/// </summary>
		public class Record : IDisposable
		{
			DataInterfaceBase<T> parent;
			Dictionary<string, object> vFields;

			internal Record(DataInterfaceBase<T> parent)
			{
				vFields = new Dictionary<string, object>();
				this.parent = parent;
				// Makes sure the parent's fields, and through them normally the schema, exist
				// before any column check.
				parent.MakeFields(null);
			}

			public void Dispose()
			{
				parent = null;
				vFields = null;
			}

			public bool HasField(string FieldName)
			{
				return parent.dtSchema.Columns.Contains(FieldName);
			}
		
			/// <summary>
			/// Reading a valid column that was never set returns null; an unknown column throws in
			/// both directions.
			/// </summary>
			public object this[string FieldName]
			{
				get
				{
					if (!parent.dtSchema.Columns.Contains(FieldName))
						throw new Exception("Colonna " + FieldName + " non esistente");
					if (!vFields.ContainsKey(FieldName))
						return null;
					return vFields[FieldName];
				}
				set
				{
					if (!parent.dtSchema.Columns.Contains(FieldName))
						throw new Exception("Colonna " + FieldName + " non esistente");
					vFields[FieldName] = value;
				}
			}

			/// <summary>
			/// Copies o's member values into the buffer for columns present in the schema. Enums
			/// are stored as their ToString text. Null values, and values ReflectUti.IsNull reports
			/// as null, are skipped unless forceNull is set. A basic member named FIELD, in any
			/// case, is never copied.
			/// </summary>
			public void SetRecord(object o, bool forceNull = false)
			{
				SetRecord(o, null, forceNull);
			}

			void SetRecord(object o, string prefix, bool forceNull = false)
			{
				if (o == null)
					return;

				foreach (MemberInfo m in ReflectUti.EnumFields(o.GetType(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy, true))
				{
					// Nested objects contribute only Serialize members. The recursive call below
					// always uses forceNull false.
					if (prefix != null && !ReflectUti.HasAttribute<SerializeAttribute>(m))
						continue;
					
					var name = ReflectUti.Name(m, prefix, false, parent.preferSerialize);
					if (StringUti.IsNull(name))
						continue;

					if (ReflectUti.FieldType(m).IsEnum)
					{
						if (SqlUti.Contains(parent.dtSchema.Columns, name, true))
						{
							object value = ReflectUti.GetValue(m, o);
							if (value != null)
								vFields[name] = value.ToString();
							else
							{
								if (forceNull)
									vFields[name] = null;
							}
							continue;
						}
					}

					if (IsBasicType(ReflectUti.FieldType(m)) && !string.Equals("FIELD", name, StringComparison.CurrentCultureIgnoreCase))
					{
						if (SqlUti.Contains(parent.dtSchema.Columns, name, true))
						{
							object value = ReflectUti.GetValue(m, o);
							if (value != null && !ReflectUti.IsNull(value))
								vFields[name] = value;
							else
							{
								if (forceNull)
									vFields[name] = null;
							}
							continue;
						}
					}

					if (!IsBasicType(ReflectUti.FieldType(m)))
					{
						if (ReflectUti.HasAttribute<SerializeAttribute>(m))
						{
							SetRecord(ReflectUti.GetValue(m, o), name + '_');
						}
					}
				}
			}

			/// <summary>
			/// Reverse of SetRecord: writes buffered values back into o's members. fieldNameFilter
			/// limits the copy to one column; a filter like "A_B" descends into member A with the
			/// filter "B".
			/// </summary>
			public void GetRecord(object o, Dictionary<object, double> vScale = null, string fieldNameFilter = null)
			{
				GetRecord(o, vScale, null, fieldNameFilter);
			}

			void GetRecord(object o, Dictionary<object, double> vScale, string prefix, string fieldNameFilter = null)
			{
				if (o == null)
					return;

				foreach (MemberInfo m in ReflectUti.EnumFields(o.GetType(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy, true))
				{
					if (prefix != null)
						if (!ReflectUti.HasAttribute<SerializeAttribute>(m) && !ReflectUti.HasAttribute<NameAttribute>(m) && !ReflectUti.HasAttribute<VisibleAttribute>(m))
							continue;

					var name = ReflectUti.Name(m, null, false, parent.preferSerialize);

					if (!StringUti.IsNull(fieldNameFilter) && fieldNameFilter.StartsWith(name + '_'))
						GetRecord(ReflectUti.GetValue(m, o), vScale, name + '_', fieldNameFilter.Substring(name.Length + 1));

					if (StringUti.IsNull(name))
						continue;
					if (!StringUti.IsNull(fieldNameFilter) && name != fieldNameFilter)
						continue;

					// The buffer is keyed by the full name, so the prefix is added back before the
					// schema and buffer lookups.
					name = StringUti.Concat(prefix, name, null);

					if (ReflectUti.FieldType(m).IsEnum)
					{
						if (SqlUti.Contains(parent.dtSchema.Columns, name, true))
						{
							if (vFields.ContainsKey(name))
							{
								object value = vFields[name];
								SetField(m, o, value);
								continue;
							}
						}
					}

					if (IsBasicType(ReflectUti.FieldType(m)) && !string.Equals("FIELD", name, StringComparison.CurrentCultureIgnoreCase))
					{
						if (SqlUti.Contains(parent.dtSchema.Columns, name, true))
						{
							if (vFields.ContainsKey(name))
							{
								object value = vFields[name];
								if (value != null && value != DBNull.Value)
								{
									// A value whose type cannot be assigned to the member becomes
									// null, which SetField ignores. Assignable values are scaled
									// back through the member's ScaleAttribute.
									object sv = !ReflectUti.FieldType(m).IsAssignableFrom(value.GetType()) ? null : MathUti.ScaleValue(value, ReflectUti.Attribute<ScaleAttribute>(m), vScale, true);
									SetField(m, o, sv);
								}
								else
									SetField(m, o, DBNull.Value);
								continue;
							}
						}
					}

					if (!IsBasicType(ReflectUti.FieldType(m)))
					{
						if (ReflectUti.HasAttribute<SerializeAttribute>(m) || ReflectUti.HasAttribute<NameAttribute>(m))
						{
							GetRecord(ReflectUti.GetValue(m, o), vScale, name + '_', null);
						}
					}
				}
			}

			/// <summary>
			/// Null is ignored. Enum values arriving as text are parsed by name, and an unknown
			/// name leaves the member untouched. Values equal to the current one are not written
			/// again. DBNull clears the member through ReflectUti.SetNull.
			/// </summary>
			static void SetField(MemberInfo m, object o, object value)
			{
				if (value == null)
					return;

				Type t = ReflectUti.FieldType(m);
				if (t.IsEnum)
					if (value.GetType() != t)
					{
						value = ReflectUti.EnumFromName(t, value.ToString(), false, false);
						if (value == null)
							return;
					}

				if (value.Equals(ReflectUti.GetValue(m, o)))
					return;

				if (value == DBNull.Value || value == null)
					ReflectUti.SetNull(m, o);
				else
					ReflectUti.SetValue(m, o, value);
			}

			/// <summary>
			/// Same check as the indexer, but it goes through SqlUti.Contains with its extra flag.
			/// </summary>
			public void Set(string FieldName, object o)
			{
				if (!SqlUti.Contains(parent.dtSchema.Columns, FieldName, true))
					throw new Exception("Colonna " + FieldName + " non esistente");
				vFields[FieldName] = o;
			}

			public int Insert(int id = 0)
			{
				int ret = 0;

				string FieldId = SqlUti.IdentityField(parent.dtSchema);
				bool hasId = false;
				string sqlFields = string.Empty;
				string sqlValues = string.Empty;

				// hasId is still false at this point, so a Transaction is always opened and
				// committed only after the INSERT succeeds.
				Transaction t = hasId ? (Transaction)null : new Transaction(parent._conn, true);
				try
				{
					if (id == 0 || id == (int)Defs.Null)
					{
						if (!parent.dtSchema.Columns[FieldId].AutoIncrement)
						{
							string sql = @"SELECT MAX(" + FieldId + @") FROM " + SqlUti.SurroundField(this.parent.tableName, this.parent._conn);
							ret = id == 0 || Defs.IsNull(id) ? SqlUti.GetScalarAsInt(sql, this.parent._conn) + 1 : id;
						}
						else
							hasId = true;
					}
					else
						ret = id;

					using (DbCommand cmd = parent._conn.CreateCommand())
					{
						cmd.Transaction = Transaction.GetTransaction(parent._conn);

						foreach (var kv in vFields)
							parent.WriteParameterValue(cmd, kv.Key, kv.Value, ref sqlFields, ref sqlValues);

						// Audit columns are filled only when the schema has them and the buffer
						// has no value for them: creation and update dates use UTC now, and the
						// user columns take UserUti.idUser when it is set.
						if (parent.dtSchema.Columns.IndexOf("_crD_") >= 0)
						{
							if (!vFields.ContainsKey("_crD_"))
								parent.WriteParameterValue(cmd, "_crD_", DateTime.UtcNow, ref sqlFields, ref sqlValues);
						}
						if (parent.dtSchema.Columns.IndexOf("_upD_") >= 0)
						{
							if (!vFields.ContainsKey("_upD_"))
								parent.WriteParameterValue(cmd, "_upD_", DateTime.UtcNow, ref sqlFields, ref sqlValues);
						}
						if (!Defs.IsNull(UserUti.idUser))
							if (parent.dtSchema.Columns.Contains("_crU_"))
								if (!vFields.ContainsKey("_crU_"))
									parent.WriteParameterValue(cmd, "_crU_", UserUti.idUser, ref sqlFields, ref sqlValues);
						if (!Defs.IsNull(UserUti.idUser))
							if (parent.dtSchema.Columns.Contains("_guid_"))
								if (!vFields.ContainsKey("_guid_"))
									parent.WriteParameterValue(cmd, "_guid_", UserUti.idUser, ref sqlFields, ref sqlValues);
						if (!Defs.IsNull(UserUti.idUser))
							if (parent.dtSchema.Columns.Contains("_upU_"))
								if (!vFields.ContainsKey("_upU_"))
									parent.WriteParameterValue(cmd, "_upU_", UserUti.idUser, ref sqlFields, ref sqlValues);
						if (!Defs.IsNull(UserUti.idUser))
							if (parent.dtSchema.Columns.Contains("_lckU_"))
								if (!vFields.ContainsKey("_lckU_"))
									parent.WriteParameterValue(cmd, "_lckU_", UserUti.idUser, ref sqlFields, ref sqlValues);

						string sql;
						// With the database generating the id, the field and value lists start
						// with a comma that Substring(1) removes. Otherwise they follow the
						// identity column and its literal id, which supply the separating comma.
						if (hasId)
							sql = @"INSERT INTO " + SqlUti.SurroundField(this.parent.tableName, this.parent._conn) + @"(" + sqlFields.Substring(1) + @") VALUES(" + sqlValues.Substring(1) + @"); SELECT @@IDENTITY";
						else
							sql = @"INSERT INTO " + SqlUti.SurroundField(this.parent.tableName, this.parent._conn) + @"(" + FieldId + sqlFields + @") VALUES(" + ret.ToString() + sqlValues + @")";

						cmd.CommandText = sql;
						cmd.Prepare();
						if (!hasId)
							SqlUti.ExecuteLogged(cmd);
						else
							ret = SqlUti.GetValueAsInt(cmd.ExecuteScalar(), 0);
					}
					// Cleared before Commit. If any earlier step throws, the buffer is kept and
					// the transaction is disposed without a commit.
					vFields.Clear();
					if (t != null)
						t.Commit();
				}
				finally
				{
					if (t != null)
					{
						t.Dispose();
					}
				}

				return ret;
			}

			string FieldId { get { return SqlUti.IdentityField(parent.dtSchema); } }

			/// <summary>
			/// Updates when a row with this id already exists and returns that same id. Otherwise
			/// it inserts, so a non-zero id missing from the table becomes the new row's id.
			/// </summary>
			public int Save(int id, bool forceNull = false)
			{
				// id è l'identificativo dell'oggetto
				if (id != 0 && id != (int)Defs.Null)
					if (SqlUti.GetScalarAsInt(string.Format(@"SELECT COUNT(*) FROM {1} WHERE {2} = {3}", FieldId, SqlUti.SurroundField(parent.tableName, parent._conn), FieldId, id), parent._conn) > 0)
					{
						Update(id);
						return id;
					}

				return Insert(id);
			}

			/// <summary>
			/// An empty buffer issues no SQL at all. Each buffered value becomes a parameter,
			/// except SqlUti.SqlText values, which are inlined as SQL expressions. DBNull, and
			/// DateTime or TimeSpan values reporting IsNull, are sent as DBNull.
			/// </summary>
			public void Update(int Id)
			{
				if (vFields.Count == 0)
					return;

				string sql = @"UPDATE " + SqlUti.SurroundField(parent.tableName, parent._conn) + @" SET ";
				bool first = true;
				using (DbCommand cmd = parent._conn.CreateCommand())
				{
					cmd.Transaction = Transaction.GetTransaction(parent._conn);

					foreach (var kv in vFields)
					{
						DataColumn col = parent.dtSchema.Columns[kv.Key];
						if (!(kv.Value is SqlUti.SqlText))
						{
							if (kv.Value == DBNull.Value || (kv.Value is DateTime && ((DateTime)kv.Value).IsNull()) || kv.Value == (object)Defs.Null)
								SqlUti.AddParameter(cmd, col, DBNull.Value);
							else if (kv.Value == DBNull.Value || (kv.Value is TimeSpan && ((TimeSpan)kv.Value).IsNull()) || kv.Value == (object)Defs.Null)
								SqlUti.AddParameter(cmd, col, DBNull.Value);
							else
								SqlUti.AddParameter(cmd, col, kv.Value);
							SqlUti.AppendAssignment(col.ColumnName, SqlUti.ParameterName(col.ColumnName, parent._conn), ref sql, ref first, parent._conn);
						}
						else
						{
							SqlUti.AppendAssignment(col.ColumnName, SqlUti.ToSql(((SqlUti.SqlText)(kv.Value)).value), ref sql, ref first, parent._conn);
						}
					}

					// The update date is always refreshed when the column exists. The user columns
					// are set only when the buffer does not already carry them.
					if (parent.dtSchema.Columns.IndexOf("_upD_") >= 0)
					{
						DataColumn col = parent.dtSchema.Columns["_upD_"];
						SqlUti.AddParameter(cmd, col, DateTime.UtcNow);
						SqlUti.AppendAssignment(col.ColumnName, SqlUti.ParameterName(col.ColumnName, parent._conn), ref sql, ref first, parent._conn);
					}

					if (!Defs.IsNull(UserUti.idUser))
						if (parent.dtSchema.Columns.Contains("_upU_"))
							if (!vFields.ContainsKey("_upU_"))
							{
								DataColumn col = parent.dtSchema.Columns["_upU_"];
								SqlUti.AddParameter(cmd, col, UserUti.idUser);
								SqlUti.AppendAssignment(col.ColumnName, SqlUti.ParameterName(col.ColumnName, parent._conn), ref sql, ref first, parent._conn);
							}

					if (!Defs.IsNull(UserUti.idUser))
						if (parent.dtSchema.Columns.Contains("_lckU_"))
							if (!vFields.ContainsKey("_lckU_"))
							{
								DataColumn col = parent.dtSchema.Columns["_lckU_"];
								SqlUti.AddParameter(cmd, col, UserUti.idUser);
								SqlUti.AppendAssignment(col.ColumnName, SqlUti.ParameterName(col.ColumnName, parent._conn), ref sql, ref first, parent._conn);
							}


					// The row is selected by the schema's identity column with the id written as a
					// literal.
					sql += @" WHERE " + FieldId + @"=" + Id.ToString();
					cmd.CommandText = sql;
					cmd.Prepare();

					SqlUti.ExecuteLogged(cmd);
				}
				// Reached only when the UPDATE did not throw, so after a failure the values remain
				// buffered.
				vFields.Clear();
			}

			/// <summary>
			/// Text dump of the buffer: each entry shows its key, the value, the value's type name
			/// and, for strings, their length.
			/// </summary>
			public string FieldsToString
			{
				get
				{
					string s = string.Empty;
					foreach (var kv in vFields)
					{
						s += kv.Key + @"': ";
						if (kv.Value == null)
							s += "null";
						else
							s += kv.Value.ToString() + "<" + kv.Value.GetType().Name + ">" + (kv.Value is string ? "[" + (kv.Value as string).Length.ToString() + "]" : string.Empty) + ", ";
					}
					return s;
				}
			}
		}
	}
}
