/*
 * Static helper for ADO.NET database work. It runs scripts split into batches on GO lines and
 * reads scalars with loose type coercion. It caches table schemas and builds parameterized INSERT
 * and UPDATE statements that fill audit columns. It maps attributed object members to columns by
 * reflection and runs repeated inserts through cached, prepared templates. Provider-specific
 * behaviour comes from SqlHelper instances keyed by the connection's runtime type, with SQL Server
 * preregistered. Static dictionaries hold the caches and the set of open connections. Most
 * commands join whatever Transaction.GetTransaction returns for the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using System.Data;
using System.Reflection;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Drawing;
using System.Globalization;
using EvlaBex.Elastic;
using DataInterface = BelleLio.ImageAttribute;
using Record = BelleLio.ImageAttribute.Record;

namespace TeltaZo
{

	public static partial class SqlUti
	{
		/// <summary>
		/// Reflection flags for every member enumeration here: instance members of any visibility,
		/// plus inherited ones where FlattenHierarchy applies, can map to columns.
		/// </summary>
		private const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// Filled on first use by ConvertToDbType; maps CLR types to SqlDbType values.
		/// </summary>
		static Hashtable typesTable;

		/// <summary>
		/// Filled on first use by ToDbType; maps CLR types to provider-neutral DbType values.
		/// </summary>
		private static Hashtable dbTypesTable;

		/// <summary>
		/// Seconds used by ExecuteBatch when the timeout it receives counts as null under
		/// Defs.IsNull.
		/// </summary>
		private const int DefaultCommandTimeout = 45;

		/// <summary>
		/// Schemas keyed by database name plus select text, written by GetTableSchema; no method
		/// here removes entries, so a schema change needs a new key or a restart to be seen.
		/// </summary>
		private static Dictionary<string, DataTable> schemaCache = new Dictionary<string, DataTable>();

		/// <summary>
		/// General cache shared by SetColumns ("LOG4_" keys) and DataTableSchema ("S_DP_" keys);
		/// the prefixes keep the two kinds of entry from colliding.
		/// </summary>
		private static Dictionary<string, object> cache = new Dictionary<string, object>();

		/// <summary>
		/// Looked up by the exact runtime type of a connection, so a provider takes part in
		/// Enclose, adapters, parameters and bulk inserts only after AddHelper registers it.
		/// </summary>
		private static Dictionary<Type, SqlHelper> helpers = new Dictionary<Type, SqlHelper>()
		{
			{ typeof(SqlConnection), new SqlUti.SqlServerHelper() }
		};

		/// <summary>
		/// Keyed "table,column"; GetSqlParameter stores entries only for decimal columns, so their
		/// precision and scale are read from the database once.
		/// </summary>
		private static Dictionary<string, SqlParameter> parameterCache = new Dictionary<string, SqlParameter>();

		/// <summary>
		/// Insert templates keyed by table name, connection type name and the optional field list;
		/// BeginInsert reads and writes it under Lock.
		/// </summary>
		private static Dictionary<string, SqlUti.InsertTemplate> insertTemplates = new Dictionary<string, SqlUti.InsertTemplate>();

		/// <summary>
		/// Connections created through NewConnection, with their opening time and stack trace; an
		/// entry leaves when its connection raises Disposed.
		/// </summary>
		private static ConcurrentDictionary<DbConnection, SqlUti.ConnectionInfo> openConnections = new ConcurrentDictionary<DbConnection, SqlUti.ConnectionInfo>();

		/// <summary>
		/// Local time of the last CheckOpenConnections report; it limits reports to one per minute.
		/// </summary>
		private static DateTime lastConnectionCheck = DateTime.Now;

		/// <summary>
		/// Replaces any helper already registered for the same connection type.
		/// </summary>
		public static void AddHelper(SqlHelper helper)
		{
			SqlUti.helpers[helper.type] = helper;
		}

		/// <summary>
		/// Fallback for DataAdapterFromConnection when no helper exists or the helper returns null;
		/// a handler must set DataAdapter on the arguments or the caller gets null.
		/// </summary>
		public static event SqlUti.GetDataAdapterEvent OnGetDataAdapter;

		/// <summary>
		/// Measures the longest stored text of required string columns and assigns defaults to
		/// required columns. The cache key adds each such column's name to the table name, so table
		/// Cust with required string columns Name and Code gives "LOG4_Cust_Name_Code".
		/// </summary>
		public static void SetColumns(string TableName, DataColumnCollection Columns, DbConnection Connection)
		{
			string cacheKey = "LOG4_" + TableName;
			foreach (DataColumn dataColumn in Columns)
			{
				// Columns whose names start with "Id" are skipped everywhere in this method; the
				// test is a prefix match, so "IdCustomer" is skipped as well.
				if (!dataColumn.ColumnName.StartsWith("Id"))
				{
					// The bool alternative cannot hold together with the string test, so in effect
					// only non-nullable string columns extend the key.
					if ((!dataColumn.AllowDBNull || dataColumn.DataType == typeof(bool)) && dataColumn.DataType == typeof(string))
					{
						cacheKey = cacheKey + "_" + dataColumn.ColumnName;
					}
				}
			}
			Dictionary<string, int> maxLengths;
			if (SqlUti.HasCache(cacheKey))
			{
				maxLengths = SqlUti.GetCache<Dictionary<string, int>>(cacheKey);
			}
			else
			{
				maxLengths = new Dictionary<string, int>();
				// One query measures all qualifying columns, e.g. "SELECT MAX(LEN(Cust.[Name])) AS
				// [Name],MAX(LEN(Cust.[Code])) AS [Code]" followed by " FROM Cust".
				string sql = "";
				foreach (DataColumn column in Columns)
				{
					if (column.ColumnName.StartsWith("Id"))
					{
						continue;
					}
					if (!column.AllowDBNull || column.DataType == typeof(bool))
					{
						if (column.DataType != typeof(string))
						{
							continue;
						}
						sql = string.Concat(sql, (sql.Length == 0 ? "SELECT " : ","));
						sql = string.Concat(new string[] { sql, "MAX(LEN(", TableName, ".[", column.ColumnName, "])) AS [", column.ColumnName, "]" });
					}
				}
				// With no qualifying column no query runs and an empty dictionary is cached, so
				// the final loop sets no MaxLength.
				if (sql.Length > 0)
				{
					using (RecordInterface recordInterface = new RecordInterface(string.Concat(sql, " FROM ", TableName), Connection, false))
					{
						for (int i = 0; i < recordInterface.FieldCount; i++)
						{
							// Result columns are aliased to the source column names, so the
							// dictionary is keyed by column name.
							maxLengths[recordInterface.GetFieldName(i)] = recordInterface.GetInt(i);
						}
					}
				}
				// Later calls with the same key reuse these lengths even if longer text has been
				// stored since.
				SqlUti.SetCache<Dictionary<string, int>>(cacheKey, maxLengths);
			}
			for (int j = Columns.Count - 1; j >= 0; j--)
			{
				DataColumn item = Columns[j];
				if (!item.ColumnName.StartsWith("Id"))
				{
					// Non-Id required (or bool) columns that are writable get a default: bool
					// true, int and byte 0, decimal 0, string empty, DateTime the local time at
					// this call; any other type throws "Tipo non gestito".
					if ((!item.AllowDBNull || item.DataType == typeof(bool)) && !item.ReadOnly)
					{
						if (item.DataType == typeof(bool))
						{
							item.DefaultValue = true;
						}
						else if (item.DataType == typeof(int))
						{
							item.DefaultValue = 0;
						}
						else if (item.DataType == typeof(decimal))
						{
							item.DefaultValue = 0m;
						}
						else if (item.DataType == typeof(string))
						{
							item.DefaultValue = "";
						}
						else if (item.DataType == typeof(DateTime))
						{
							item.DefaultValue = DateTime.Now;
						}
						else if (item.DataType != typeof(byte))
						{
							throw new Exception(string.Concat("Tipo non gestito ", item.DataType.Name));
						}
						else
						{
							item.DefaultValue = 0;
						}
					}
				}
				// MaxLength is applied only to string columns with a positive measured length;
				// columns absent from maxLengths read as 0 and stay unchanged.
				if (item.DataType != typeof(string))
				{
					continue;
				}
				int len = maxLengths.ContainsKey(item.ColumnName) ? maxLengths[item.ColumnName] : 0;
				if (len <= 0)
				{
					continue;
				}
				item.MaxLength = len;
			}
		}

		/// <summary>
		/// Returns the single base table behind every column of the query, or null when a column
		/// has no base table (e.g. a computed expression), when columns come from two tables, or
		/// when the table is a view. A query with no columns also returns null because tableName is
		/// never set.
		/// </summary>
		public static string SqlTable(string Sql, DbConnection Connection)
		{
			using (DbCommand dbCommand = Connection.CreateCommand())
			{
				dbCommand.CommandText = Sql;
				dbCommand.Transaction = Transaction.GetTransaction(Connection);
				// SchemaOnly returns no rows; KeyInfo asks the provider to fill base table details
				// in the schema table.
				using (DbDataReader dbDataReader = dbCommand.ExecuteReader(CommandBehavior.KeyInfo | CommandBehavior.SchemaOnly))
				{
					using (DataTable schemaTable = dbDataReader.GetSchemaTable())
					{
						dbDataReader.Close();
						string tableName = null;
						foreach (DataRow row in schemaTable.Rows)
						{
							if (row.IsNull(SchemaTableColumn.BaseTableName))
							{
								return null;
							}
							string baseTableName = row[SchemaTableColumn.BaseTableName].ToString();
							if (baseTableName == string.Empty)
							{
								return null;
							}
							if (tableName != null)
							{
								if (baseTableName != tableName)
								{
									return null;
								}
							}
							// IsView runs one query per result column, even when every column
							// names the same table.
							if (SqlUti.IsView(baseTableName, Connection))
							{
								return null;
							}
							tableName = baseTableName;
						}
						dbDataReader.Close();
						return tableName;
					}
				}
			}
		}

		/// <summary>
		/// A query counts as read-only when SqlTable cannot name one updatable base table for it.
		/// </summary>
		public static bool SqlIsReadOnly(string Sql, DbConnection Connection)
		{
			return SqlUti.SqlTable(Sql, Connection) == null;
		}

		/// <summary>
		/// The cached DataTable instance is returned to every later caller with the same SQL text,
		/// so changes one caller makes to it are seen by all.
		/// </summary>
		public static DataTable DataTableSchema(string Sql, DbConnection Connection)
		{
			DataTable dataTable;
			string str = "S_DP_" + Sql;
			if (SqlUti.HasCache(str))
			{
				dataTable = SqlUti.GetCache<DataTable>(str);
			}
			else
			{
				DataTable dataTable1 = new DataTable();
				using (DbDataAdapter dbDataAdapter = SqlUti.DataAdapterFromConnection(Sql, Connection))
				{
					dbDataAdapter.SelectCommand.Transaction = Transaction.GetTransaction(Connection);
					// SchemaType.Source keeps the source column names and constraints without
					// applying any table mappings.
					dbDataAdapter.FillSchema(dataTable1, SchemaType.Source);
					dataTable = SqlUti.SetCache<DataTable>(str, dataTable1);
				}
			}
			return dataTable;
		}

		/// <summary>
		/// Resolution order is the registered helper first, then the OnGetDataAdapter event; the
		/// result is null when neither supplies an adapter.
		/// </summary>
		public static DbDataAdapter DataAdapterFromConnection(string command, DbConnection connection)
		{
			Type type = connection.GetType();
			if (SqlUti.helpers.ContainsKey(type))
			{
				DbDataAdapter adapter = SqlUti.helpers[type].GetAdapter(command, connection);
				if (adapter != null)
				{
					return adapter;
				}
			}
			if (SqlUti.OnGetDataAdapter != null)
			{
				SqlUti.GetDataAdapterArgs getDataAdapterArg = new SqlUti.GetDataAdapterArgs()
				{
					Connection = connection,
					Command = command
				};
				SqlUti.OnGetDataAdapter(null, getDataAdapterArg);
				return getDataAdapterArg.DataAdapter;
			}
			return null;
		}

		/// <summary>
		/// The key column comes from the cached schema via IdentityField; the table name is
		/// enclosed by the provider helper and the id is formatted into the text.
		/// </summary>
		public static void Delete(this DbConnection connection, string tableName, int id)
		{
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			SqlUti.ExecuteCommand(string.Format("DELETE FROM {0} WHERE {1}={2}", SqlUti.Enclose(connection, tableName), SqlUti.IdentityField(tableSchema), id), connection, int.MaxValue);
		}

		/// <summary>
		/// The where clause is inserted verbatim; a null or empty clause deletes every row of the
		/// table.
		/// </summary>
		public static void Delete(this DbConnection connection, string tableName, string @where)
		{
			SqlUti.ExecuteCommand(string.Concat("DELETE FROM ", SqlUti.Enclose(connection, tableName), (!StringUti.IsNull(@where) ? string.Concat(" WHERE ", @where) : "")), connection, int.MaxValue);
		}

		/// <summary>
		/// The TimeSpan becomes whole seconds through MathUti.ToInteger before reaching the batch
		/// runner.
		/// </summary>
		public static void ExecuteCommand(this DbConnection connection, string command, TimeSpan timeout)
		{
			SqlUti.ExecuteCommand(command, connection, MathUti.ToInteger(timeout.TotalSeconds));
		}

		public static void ExecuteCommand(this DbConnection connection, string command)
		{
			SqlUti.ExecuteCommand(command, connection, int.MaxValue);
		}

		/// <summary>
		/// Splits the script on lines equal to GO (case-insensitive) and runs each batch
		/// separately, because GO is a client-side separator the server does not accept. The batch
		/// after the last GO runs after the loop; empty batches are skipped by ExecuteBatch.
		/// </summary>
		public static void ExecuteCommand(string sCommand, DbConnection Connection, int timeout = int.MaxValue)
		{
			string[] strArrays = StringUti.ToLines(sCommand, true);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < strArrays.Length; i++)
			{
				string str = strArrays[i];
				if (str.Equals("GO", StringComparison.CurrentCultureIgnoreCase))
				{
					SqlUti.ExecuteBatch(stringBuilder, Connection, timeout);
				}
				else
				{
					stringBuilder.AppendLine(str);
				}
			}
			SqlUti.ExecuteBatch(stringBuilder, Connection, timeout);
		}

		/// <summary>
		/// Same as the four-argument overload with "GO" as the separator.
		/// </summary>
		public static void ExecuteCommands(string sql, DbConnection connection, bool useTransaction = false)
		{
			SqlUti.ExecuteCommands(sql, "GO", connection, useTransaction);
		}

		/// <summary>
		/// With useTransaction the work recurses without a transaction inside a new Transaction;
		/// Commit is reached only if every chunk succeeds, otherwise the exception leaves the
		/// Transaction to its Dispose.
		/// </summary>
		public static void ExecuteCommands(string sql, string separator, DbConnection connection, bool useTransaction = false)
		{
			if (useTransaction)
			{
				using (Transaction transaction = new Transaction(connection))
				{
					SqlUti.ExecuteCommands(sql, separator, connection, false);
					transaction.Commit();
				}
				return;
			}
			// The separator is lowercased once so that comparing it to each trimmed, lowercased
			// line ignores case.
			separator = separator.ToLower();
			StringBuilder stringBuilder = new StringBuilder();
			string[] lines = StringUti.ToLines(sql, true);
			for (int i = 0; i < lines.Length; i++)
			{
				string str = lines[i];
				if (str.Trim().ToLower() != separator)
				{
					// Lines are trimmed before they are appended, so leading indentation does not
					// reach the server.
					stringBuilder.AppendLine(str.Trim());
				}
				else
				{
					if (stringBuilder.Length > 0)
					{
						// Each chunk goes through ExecuteCommand, which splits again on GO lines;
						// with the default separator the chunk holds no GO line and runs as one
						// batch.
						SqlUti.ExecuteCommand(stringBuilder.ToString(), connection, int.MaxValue);
					}
					stringBuilder.Clear();
				}
			}
			if (stringBuilder.Length > 0)
			{
				SqlUti.ExecuteCommand(stringBuilder.ToString(), connection, int.MaxValue);
			}
		}

		/// <summary>
		/// Only SQL Server connections get a builder; it quotes identifiers with brackets. Other
		/// providers get null.
		/// </summary>
		public static DbCommandBuilder CommandBuilderFromConnection(DbConnection Connection)
		{
			DbCommandBuilder commandBuilder = null;
			if (Connection is SqlConnection)
			{
				commandBuilder = new SqlCommandBuilder();
			}
			if (commandBuilder != null)
			{
				commandBuilder.QuotePrefix = "[";
				commandBuilder.QuoteSuffix = "]";
			}
			return commandBuilder;
		}

		/// <summary>
		/// The SqlCommand joins the connection's current transaction; non-SQL Server connections
		/// get null.
		/// </summary>
		public static DbCommand CommandFromConnection(string Sql, DbConnection Connection)
		{
			if (Connection is SqlConnection)
			{
				return new SqlCommand(Sql, Connection as SqlConnection, Transaction.GetTransaction(Connection) as SqlTransaction);
			}
			return null;
		}

		/// <summary>
		/// Returns null for a null connection, and maps DBNull to null so callers test one case.
		/// </summary>
		public static object GetScalar(string sCommand, DbConnection Connection)
		{
			object obj = null;
			if (Connection == null)
			{
				return null;
			}
			using (DbCommand dbCommand = Connection.CreateCommand())
			{
				dbCommand.CommandText = sCommand;
				dbCommand.Connection = Connection;
				dbCommand.Transaction = Transaction.GetTransaction(Connection);
				obj = dbCommand.ExecuteScalar();
			}
			if (obj != null && obj != DBNull.Value)
			{
				return obj;
			}
			return null;
		}

		public static string GetScalarAsString(string sCommand, DbConnection Connection)
		{
			object scalar = SqlUti.GetScalar(sCommand, Connection);
			if (scalar == null || scalar == DBNull.Value)
			{
				return null;
			}
			return scalar.ToString();
		}

		public static bool GetScalarAsBool(string sCommand, DbConnection Connection)
		{
			return SqlUti.GetScalarAsBool(sCommand, false, Connection);
		}

		/// <summary>
		/// bool is returned as is, byte and int are true when nonzero; other types such as long,
		/// short or string yield Default. A tinyint 2 gives true; a bigint 1 gives Default.
		/// </summary>
		public static bool GetScalarAsBool(string sCommand, bool Default, DbConnection Connection)
		{
			object scalar = SqlUti.GetScalar(sCommand, Connection);
			if (scalar == null || scalar == DBNull.Value)
			{
				return Default;
			}
			if (scalar is bool)
			{
				return (bool)scalar;
			}
			if (scalar is byte)
			{
				return (byte)scalar != 0;
			}
			if (!(scalar is int))
			{
				return Default;
			}
			return (int)scalar != 0;
		}

		/// <summary>
		/// A missing value becomes Defs.Null cast to DateTime; a value of any other type throws
		/// InvalidCastException on unboxing.
		/// </summary>
		public static DateTime GetScalarAsDateTime(string sCommand, DbConnection Connection)
		{
			object scalar = SqlUti.GetScalar(sCommand, Connection);
			if (scalar == null || scalar == DBNull.Value)
			{
				return (DateTime)Defs.Null;
			}
			return (DateTime)scalar;
		}

		public static decimal GetScalarAsDecimal(string sCommand, DbConnection Connection)
		{
			return SqlUti.GetScalarAsDecimal(sCommand, 0M, Connection);
		}

		/// <summary>
		/// Types outside the listed ones, such as long or short, yield Default. Converting a double
		/// or float outside decimal's range, or NaN, throws OverflowException.
		/// </summary>
		public static decimal GetScalarAsDecimal(string sCommand, decimal Default, DbConnection Connection)
		{
			object scalar = SqlUti.GetScalar(sCommand, Connection);
			if (scalar == null || scalar == DBNull.Value)
			{
				return Default;
			}
			if (scalar is decimal)
			{
				return (decimal)scalar;
			}
			if (scalar is float)
			{
				return (decimal)((float)scalar);
			}
			if (scalar is double)
			{
				return (decimal)((double)scalar);
			}
			if (scalar is int)
			{
				return (int)scalar;
			}
			if (!(scalar is byte))
			{
				return Default;
			}
			return (byte)scalar;
		}

		public static double GetScalarAsDouble(string sCommand, DbConnection Connection)
		{
			return SqlUti.GetScalarAsDouble(sCommand, 0, Connection);
		}

		/// <summary>
		/// Same pattern as the decimal version; decimal values convert to the nearest double, and
		/// types not listed, such as long, yield Default.
		/// </summary>
		public static double GetScalarAsDouble(string sCommand, double Default, DbConnection Connection)
		{
			object scalar = SqlUti.GetScalar(sCommand, Connection);
			if (scalar == null || scalar == DBNull.Value)
			{
				return Default;
			}
			if (scalar is double)
			{
				return (double)scalar;
			}
			if (scalar is decimal)
			{
				return (double)((decimal)scalar);
			}
			if (scalar is float)
			{
				return (float)scalar;
			}
			if (scalar is int)
			{
				return (int)scalar;
			}
			if (!(scalar is byte))
			{
				return Default;
			}
			return (byte)scalar;
		}

		/// <summary>
		/// Each value is unboxed straight to T, so T must match the stored type exactly: an int
		/// column read as List&lt;long&gt; throws InvalidCastException.
		/// </summary>
		public static List<T> GetFieldArray<T>(string sql, string field, DbConnection connection)
		{
			List<T> ts = new List<T>();
			using (RecordInterface recordInterface = new RecordInterface(sql, connection, false))
			{
				foreach (RecordReader recordReader in recordInterface)
				{
					ts.Add((T)recordReader.GetField(field));
				}
			}
			return ts;
		}

		/// <summary>
		/// Lazy iterator: the query runs on the first MoveNext and the reader is disposed when
		/// enumeration ends or the enumerator is disposed, so the connection must stay open until
		/// then. GetFieldAsInt is passed 0 as its second argument.
		/// </summary>
		public static IEnumerable<int> GetIds(this DbConnection connection, string sql, string fieldName = "Id")
		{
			using (RecordInterface record = new RecordInterface(sql, connection, false))
			{
				foreach (RecordReader recordReader in record)
				{
					yield return recordReader.GetFieldAsInt(fieldName, 0);
				}
			}
		}

		public static int GetScalarAsInt(string sCommand, DbConnection Connection)
		{
			return SqlUti.GetScalarAsInt(sCommand, 0, Connection);
		}

		/// <summary>
		/// Handles int, long, short, byte and bool (true gives 1, false 0); other types yield
		/// Default.
		/// </summary>
		public static int GetScalarAsInt(string sCommand, int Default, DbConnection Connection)
		{
			object scalar = SqlUti.GetScalar(sCommand, Connection);
			if (scalar == null || scalar == DBNull.Value)
			{
				return Default;
			}
			if (scalar is int)
			{
				return (int)scalar;
			}
			// A long is narrowed with an explicit cast, so a COUNT_BIG above int.MaxValue wraps
			// unless the build checks overflow.
			if (scalar is long)
			{
				return (int)((long)scalar);
			}
			if (scalar is short)
			{
				return (short)scalar;
			}
			if (scalar is byte)
			{
				return (byte)scalar;
			}
			if (!(scalar is bool))
			{
				return Default;
			}
			return ((bool)scalar ? 1 : 0);
		}

		/// <summary>
		/// Lazy like GetIds; yields the first column of each row through GetValueAsInt with default
		/// 0.
		/// </summary>
		public static IEnumerable<int> EnumScalarAsInt(string sCommand, DbConnection connection)
		{
			using (RecordInterface recordInterface = new RecordInterface(sCommand, connection, false))
			{
				foreach (RecordReader current in recordInterface)
				{
					yield return SqlUti.GetValueAsInt(current[0], 0);
				}
			}
		}

		/// <summary>
		/// A three-part name such as "Sales.dbo.Orders" switches the lookup to database Sales and
		/// table Orders; any other dotted name is matched whole against TABLE_NAME.
		/// </summary>
		public static bool FieldExists(string TableName, string FieldName, DbConnection Connection)
		{
			if (Connection == null)
			{
				return false;
			}
			string database = Connection.Database;
			if (TableName.Contains("."))
			{
				string[] chrArray = TableName.Split(new char[] { '.' });
				if (chrArray.Length == 3)
				{
					database = chrArray[0];
					TableName = chrArray[2];
				}
			}
			// Table and field names are passed through ToSql so embedded apostrophes are doubled
			// inside the quoted literals.
			string[] strArrays = new string[] { "SELECT COUNT(*) FROM [", database, "].INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='", SqlUti.ToSql(TableName), "' AND COLUMN_NAME='", SqlUti.ToSql(FieldName), "'" };
			return SqlUti.GetScalarAsInt(string.Concat(strArrays), Connection) != 0;
		}

		/// <summary>
		/// Kept for callers of the old name; it formats through the DateTime ToSql extension that
		/// takes no connection.
		/// </summary>
		[Obsolete]
		public static string SqlDate(DateTime dt)
		{
			return SqlUti.ToSql(dt);
		}

		/// <summary>
		/// null and DBNull both become the empty string, never null.
		/// </summary>
		public static string GetValueAsString(this object oField)
		{
			if (oField == null || oField == DBNull.Value)
			{
				return "";
			}
			return oField.ToString();
		}

		/// <summary>
		/// Strings are parsed with DateTime.TryParse under the current culture, and an unparseable
		/// string gives Defs.Null instead of throwing.
		/// </summary>
		public static DateTime GetValueAsDateTime(object oField)
		{
			if (oField == null || oField.GetType() == typeof(DBNull))
			{
				return (DateTime)Defs.Null;
			}
			string str = oField as string;
			DateTime dateTime;
			if (str != null)
			{
				if (DateTime.TryParse(str, out dateTime))
				{
					return dateTime;
				}
				else
				{
					return (DateTime)Defs.Null;
				}
			}
			// A TimeSpan is added to default(DateTime), so 90 minutes yields 01:30 on the first
			// day of DateTime's range.
			if (oField is TimeSpan)
			{
				TimeSpan timeSpan = (TimeSpan)oField;
				return default(DateTime).AddMilliseconds(timeSpan.TotalMilliseconds);
			}
			// Any other type is unboxed as DateTime and throws InvalidCastException if it is not
			// one.
			return (DateTime)oField;
		}

		/// <summary>
		/// Reads colours stored either as a Color, an HTML string via ColorUti.FromHtml, or a
		/// packed ARGB int via Color.FromArgb, matching what AddParameter writes; other types give
		/// Defs.Null.
		/// </summary>
		public static Color GetValueAsColor(object oField)
		{
			if (oField == null || oField.GetType() == typeof(DBNull))
			{
				return (Color)Defs.Null;
			}
			if (oField.GetType() == typeof(Color))
			{
				return (Color)oField;
			}
			if (oField.GetType() == typeof(string))
			{
				return ColorUti.FromHtml((string)oField);
			}
			if (oField.GetType() != typeof(int))
			{
				return (Color)Defs.Null;
			}
			return Color.FromArgb((int)oField);
		}

		/// <summary>
		/// Exact type checks via GetType: long is narrowed, decimal truncates toward zero (2.9m
		/// gives 2), byte widens, strings use int.TryParse with _default on failure, and anything
		/// else is unboxed as int, so short or bool throw InvalidCastException.
		/// </summary>
		public static int GetValueAsInt(this object oField, int _default = 0)
		{
			if (oField == null || oField.GetType() == typeof(DBNull))
			{
				return _default;
			}
			if (oField.GetType() == typeof(long))
			{
				return (int)((long)oField);
			}
			// Adding 0.1 before truncation absorbs floating error just below an integer: 2.9999999
			// becomes 3.0999999 and then 3, while 2.5 becomes 2.6 and then 2.
			if (oField.GetType() == typeof(double))
			{
				return (int)((double)oField + 0.1);
			}
			if (oField.GetType() == typeof(decimal))
			{
				return (int)((decimal)oField);
			}
			if (oField.GetType() == typeof(byte))
			{
				return (byte)oField;
			}
			if (oField.GetType() == typeof(string))
			{
				int num = _default;
				bool parsed = int.TryParse((string)oField, out num);
				return parsed ? num : _default;
			}
			// Reached for every unlisted type; only a boxed int unboxes here.
			return (int)oField;
		}

		/// <summary>
		/// Same rules as GetValueAsInt, widened to long; int values widen, and strings use
		/// long.TryParse with _default on failure.
		/// </summary>
		public static long GetValueAsLong(this object oField, long _default = 0L)
		{
			if (oField == null || oField.GetType() == typeof(DBNull))
			{
				return _default;
			}
			if (oField.GetType() == typeof(int))
			{
				return (int)oField;
			}
			if (oField.GetType() == typeof(long))
			{
				return (long)oField;
			}
			if (oField.GetType() == typeof(double))
			{
				return (long)((double)oField + 0.1);
			}
			if (oField.GetType() == typeof(decimal))
			{
				return (long)((decimal)oField);
			}
			if (oField.GetType() == typeof(byte))
			{
				return (byte)oField;
			}
			if (oField.GetType() == typeof(string))
			{
				long num = _default;
				bool parsed = long.TryParse((string)oField, out num);
				return parsed ? num : _default;
			}
			return (long)oField;
		}

		/// <summary>
		/// Only bool, int and string are understood; byte, DBNull and other types give false.
		/// Strings are true only for "true" in any case, so "1" gives false.
		/// </summary>
		public static bool GetValueAsBool(object oField)
		{
			if (oField == null)
			{
				return false;
			}
			if (oField is bool)
			{
				return (bool)oField;
			}
			if (oField is int)
			{
				return (int)oField != 0;
			}
			if (!(oField is string))
			{
				return false;
			}
			return string.Equals((string)oField, "true", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Parses strings with CultureUti.ciUSA and falls back to 0.
		/// </summary>
		public static decimal GetValueAsDecimal(this object oField)
		{
			return SqlUti.GetValueAsDecimal(CultureUti.ciUSA, oField, 0M);
		}

		/// <summary>
		/// Strings are parsed with NumberStyles.Number under ci, which allows a sign, group and
		/// decimal separators but no exponent; "1,234.5" gives 1234.5 where ',' groups and '.'
		/// separates decimals. float is not listed and yields _default, and a double outside
		/// decimal's range throws OverflowException.
		/// </summary>
		public static decimal GetValueAsDecimal(CultureInfo ci, object oField, decimal _default = 0M)
		{
			if ((oField == null) || (oField.GetType() == typeof(DBNull)))
			{
				return _default;
			}
			if (oField.GetType() == typeof(double))
			{
				return (decimal)(double)oField;
			}
			if (oField.GetType() == typeof(int))
			{
				return (int)oField;
			}
			if (oField.GetType() == typeof(long))
			{
				return (long)oField;
			}
			if (oField.GetType() == typeof(decimal))
			{
				return (decimal)oField;
			}
			if (oField.GetType() == typeof(Angle))
			{
				return MathUti.ToDecimal(((Angle)oField).deg);
			}
			if (oField.GetType() == typeof(string))
			{
				decimal num = _default;
				bool parsed = decimal.TryParse((string)oField, NumberStyles.Number, ci, out num);
				return parsed ? num : _default;
			}
			return _default;
		}

		public static double GetValueAsReal(this object oField, double _default = 0)
		{
			return SqlUti.GetValueAsReal(CultureUti.ciUSA, oField, _default);
		}

		/// <summary>
		/// Also treats values that ReflectUti.IsNull reports as null as missing; Angle values give
		/// their deg field, and strings parse like the decimal version.
		/// </summary>
		public static double GetValueAsReal(CultureInfo ci, object oField, double _default = 0)
		{
			if (oField == null || oField.GetType() == typeof(DBNull) || ReflectUti.IsNull(oField))
			{
				return _default;
			}
			if (oField.GetType() == typeof(double))
			{
				return (double)oField;
			}
			if (oField.GetType() == typeof(float))
			{
				return (float)oField;
			}
			if (oField.GetType() == typeof(decimal))
			{
				return (double)((decimal)oField);
			}
			if (oField.GetType() == typeof(int))
			{
				return (int)oField;
			}
			if (oField.GetType() == typeof(long))
			{
				return (long)oField;
			}
			if (oField.GetType() == typeof(Angle))
			{
				return ((Angle)oField).deg;
			}
			if (oField.GetType() != typeof(string))
			{
				return _default;
			}
			double num = 0;
			bool parsed = double.TryParse((string)oField, NumberStyles.Number, ci, out num);
			return parsed ? num : _default;
		}

		/// <summary>
		/// Doubles apostrophes for use inside a quoted literal but adds no quotes: "O'Brien"
		/// becomes "O''Brien". null gives the empty string.
		/// </summary>
		public static string ToSql(this string s)
		{
			if (s == null)
			{
				return string.Empty;
			}
			return s.Replace("'", "''");
		}

		/// <summary>
		/// Truncates before escaping, so the result can exceed maxSize: "ab'c" with maxSize 4
		/// becomes "ab''c", five characters.
		/// </summary>
		public static string ToSql(this string s, int maxSize)
		{
			return SqlUti.ToSql(StringUti.Truncate(s, maxSize));
		}

		public static string ToTrueSql(this string s, int MaxSize)
		{
			return SqlUti.ToTrueSql(StringUti.Truncate(s, MaxSize));
		}

		/// <summary>
		/// Adds the quotes itself and maps null to an unquoted NULL: "it's" becomes 'it''s'.
		/// </summary>
		public static string ToTrueSql(this string s)
		{
			return s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Keeps letters and digits, turns separator characters such as spaces into "_" and drops
		/// everything else: "Net price (€)" becomes "Net_price_".
		/// </summary>
		public static string ToID(this string s)
		{
			string str = string.Empty;
			if (s == null)
			{
				return str;
			}
			foreach (char chr in s)
			{
				if (char.IsLetterOrDigit(chr))
				{
					str = string.Concat(str, chr.ToString());
				}
				else if (char.IsSeparator(chr))
				{
					str = string.Concat(str, "_");
				}
			}
			return str;
		}

		/// <summary>
		/// Quoted text with milliseconds; new code should go through the connection's helper
		/// instead.
		/// </summary>
		[Obsolete("Use dt.ToSql(Connection) insted")]
		public static string ToSql(this DateTime Value)
		{
			return string.Concat("'", Value.ToString("yyyy-MM-dd HH:mm:ss.fff"), "'");
		}

		/// <summary>
		/// Delegates to the registered helper for the connection type; a null connection or an
		/// unregistered provider throws.
		/// </summary>
		public static string ToSql(this DateTime value, DbConnection connection)
		{
			if (connection == null)
			{
				throw new Exception("Connessione sconosciuta");
			}
			SqlHelper sqlHelper = ReflectUti.GetOrDefault<Type, SqlHelper>(SqlUti.helpers, connection.GetType(), null);
			if (sqlHelper == null)
			{
				throw new Exception("Helper SQL non registrato");
			}
			return sqlHelper.ToSql(value, connection);
		}

		/// <summary>
		/// Invariant culture keeps "." as the decimal separator whatever the thread culture:
		/// 1234.5m gives "1234.5".
		/// </summary>
		public static string ToSql(this decimal Value)
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Rows are numbered 1-based in SortField order inside a CTE and filtered by number:
		/// RowStart 21 and RowCount 10 keep RN 21 to 30. The result includes the extra RN column,
		/// and Where is inserted verbatim.
		/// </summary>
		public static string GetPagingSql2(string TableName, string SortField, int RowStart, int RowCount, string Where)
		{
			string str = "[RN] BETWEEN " + RowStart.ToString() + " AND " + (RowStart + RowCount - 1).ToString();
			string[] strArrays = new string[] { "WITH Piece AS (SELECT *, ROW_NUMBER() OVER(ORDER BY ", SortField, ") AS [RN] FROM [", TableName, "]", (!StringUti.IsNull(Where) ? string.Concat(" WHERE ", Where) : string.Empty), ") SELECT * FROM Piece AS [", TableName, "] WHERE ", str };
			return string.Concat(strArrays);
		}

		/// <summary>
		/// Builds three CTEs: Source over Tables, Numbered adding PageKey and RowNumber ordered by
		/// Sort (or Key when Sort is null), and Page keeping RowStart to RowStart+RowCount-1. The
		/// final select applies Filter and sorts by Group then RowNumber.
		/// </summary>
		public static string GetPagingSql(string Tables, string Key, string Sort, int RowStart, int RowCount, string Fields, string Filter, string Group)
		{
			string[] strArrays = new string[17];
			strArrays[0] = "WITH Source AS (SELECT * FROM ";
			strArrays[1] = Tables;
			strArrays[2] = "), Numbered AS (SELECT ";
			strArrays[3] = Key;
			strArrays[4] = " AS PageKey, ROW_NUMBER() OVER (ORDER BY ";
			strArrays[5] = Sort ?? Key;
			strArrays[6] = ") AS RowNumber, * FROM Source), Page AS (SELECT * FROM Numbered WHERE RowNumber BETWEEN ";
			strArrays[7] = RowStart.ToString();
			strArrays[8] = " AND ";
			strArrays[9] = (RowStart + RowCount - 1).ToString();
			strArrays[10] = ") SELECT ";
			strArrays[11] = Fields ?? " *";
			strArrays[12] = " FROM Page WHERE ";
			// Filter and Group are placed unconditionally after WHERE and ORDER BY, so callers
			// need to pass both non-empty.
			strArrays[13] = Filter;
			strArrays[14] = " ORDER BY ";
			strArrays[15] = Group;
			strArrays[16] = ", RowNumber";
			return string.Concat(strArrays);
		}

		/// <summary>
		/// An empty or null Login switches to integrated security; otherwise user ID and password
		/// are written into the connection string. The values are inserted verbatim.
		/// </summary>
		public static DbConnection ConnectSql(string Server, string Database, string Login, string Password)
		{
			string str = string.Concat("Data Source=", Server, ";Initial Catalog=", Database, ";");
			str = (!string.IsNullOrEmpty(Login) ? string.Concat(str, "User ID=", Login, ";Password=", Password, ";") : string.Concat(str, "Integrated Security=True;"));
			return SqlUti.ConnectSql(str, int.MaxValue);
		}

		[Obsolete("Use ConnectSql(string ConnectionString)")]
		public static DbConnection ConnectSql(string ConnectionString, string Database)
		{
			return SqlUti.ConnectSql(ConnectionString, int.MaxValue);
		}

		/// <summary>
		/// Returns an opened connection, or null after logging when setting the string or opening
		/// fails, so callers must check for null rather than catch.
		/// </summary>
		public static DbConnection ConnectSql(string ConnectionString, int timeOut = int.MaxValue)
		{
			SqlConnection sqlConnection = new SqlConnection();
			try
			{
				sqlConnection.ConnectionString = ConnectionString;
				if (!Defs.IsNull(timeOut))
				{
					sqlConnection.ConnectionString = string.Concat(sqlConnection.ConnectionString, "; Connection Timeout=", timeOut.ToString());
				}
				sqlConnection.Open();
			}
			catch (Exception exception)
			{
				// The failure is logged and swallowed; the half-built connection is closed and
				// discarded.
				Debug.Error(string.Concat("SqlUti.ConnectSql", ": ", Debug.Format(exception)));
				if (sqlConnection != null)
				{
					try
					{
						sqlConnection.Close();
					}
					catch
					{
					}
					sqlConnection = null;
				}
			}
			return sqlConnection;
		}

		[Obsolete("Use ConnectSql(string ConnectionString)")]
		public static DbConnection MSSqlConnect(string ConnectionString)
		{
			return SqlUti.ConnectSql(ConnectionString, int.MaxValue);
		}

		/// <summary>
		/// Draws random codes until one is not already stored in tableName.fieldName, running one
		/// COUNT query per attempt. Length counts every character including dashes.
		/// </summary>
		public static string GenNumericCode(string tableName, string fieldName, int length, DbConnection connection, int blockSize = 3)
		{
			string str;
			bool scalarAsInt;
			do
			{
				str = string.Empty;
				int num = length - str.Length;
				for (int i = 0; i < num; i++)
				{
					char chr;
					// Every (blockSize+1)-th position is a dash: length 7 with blockSize 3 puts a
					// dash at index 3, giving the pattern "xxx-xxx".
					if ((i + 1) % (blockSize + 1) != 0)
					{
						int digit = DaltaraUti.rand.Next(0, 9);
						if (digit >= 9)
						{
							chr = (char)(65 + (digit - 9));
						}
						else
						{
							chr = (char)(49 + digit);
						}
						if (chr >= 'O')
						{
							chr++;
						}
					}
					else
					{
						chr = '-';
					}
					str = string.Concat(str, chr.ToString());
				}
				// Generated codes contain only digits, letters and dashes, so the literal needs no
				// escaping.
				string[] strArrays = new string[] { "SELECT COUNT(*) FROM ", tableName, " WHERE ", fieldName, "='", str, "'" };
				scalarAsInt = SqlUti.GetScalarAsInt(string.Concat(strArrays), connection) != 0;
			}
			while (scalarAsInt);
			return str;
		}

		/// <summary>
		/// Repeats StringUti.GenCode until the candidate is absent from the column; unlike
		/// GenNumericCode the value is escaped with ToSql because the prefix may contain
		/// apostrophes.
		/// </summary>
		public static string GenCode(string tableName, string fieldName, string prefix, int length, DbConnection connection, int blockSize = 3)
		{
			string str;
			bool scalarAsInt;
			do
			{
				str = StringUti.GenCode(prefix, length, blockSize, false);
				string[] strArrays = new string[] { "SELECT COUNT(*) FROM ", tableName, " WHERE ", fieldName, "='", SqlUti.ToSql(str), "'" };
				scalarAsInt = SqlUti.GetScalarAsInt(string.Concat(strArrays), connection) != 0;
			}
			while (scalarAsInt);
			return str;
		}

		/// <summary>
		/// Fills placeholders "[Table_Field]" or "[Table.Field]" with fields of ri; an optional
		/// "|format" after the name formats DateTime values, e.g. "[Doc.Date|dd/MM/yyyy]".
		/// </summary>
		public static string Replace(this string _s, string Table, RecordInterface ri)
		{
			int start = 0;
			// Doubling every bracket gives each placeholder a "[[...]]" form to scan for: with
			// Table "Cust", "Dear [Cust_Name]" becomes "Dear [[Cust_Name]]", whose inner name
			// "Cust_Name" yields field "Name".
			string text = _s.Replace("[", "[[").Replace("]", "]]");
			while (true)
			{
				start = text.IndexOf("[[", start);
				if (start < 0)
				{
					break;
				}
				int end = text.IndexOf("]]", start);
				if (end < 0)
				{
					break;
				}
				string placeholder = text.Substring(start, end - start + 2);
				string name = placeholder.Substring(2, placeholder.Length - 4);
				// Only placeholders whose name starts with the table name and "_" or "." are
				// replaced.
				if (name.StartsWith(string.Concat(Table, "_")) || name.StartsWith(string.Concat(Table, ".")))
				{
					string format = null;
					int pipe = name.IndexOf('|');
					if (pipe >= 0)
					{
						format = name.Substring(pipe + 1);
						name = name.Substring(0, pipe);
					}
					string fieldName = name.Substring(Table.Length + 1);
					object field = ri.GetField(fieldName);
					string value = (field != null ? field.ToString() : string.Empty);
					if (field != null && !StringUti.IsNull(format) && field is DateTime)
					{
						value = ((DateTime)field).ToString(format);
					}
					// Replace swaps every occurrence of the same placeholder at once; scanning
					// resumes after the inserted value so the value's own text is not rescanned.
					text = text.Replace(placeholder, value);
					start = start + value.Length;
				}
				else
				{
					// Placeholders for other tables are skipped and stay in the result with their
					// brackets doubled.
					start = end + 2;
				}
			}
			return text;
		}

		public static DataTable GetTable(string Select, DbConnection Connection)
		{
			return SqlUti.GetTable(Select, "Table", Connection);
		}

		/// <summary>
		/// Fills a new table named TableName through the provider's adapter inside the current
		/// transaction; the adapter is disposed even when Fill throws.
		/// </summary>
		public static DataTable GetTable(string Select, string TableName, DbConnection Connection)
		{
			DataTable dataTable = new DataTable()
			{
				TableName = TableName
			};
			DbDataAdapter dbDataAdapter = SqlUti.DataAdapterFromConnection(Select, Connection);
			try
			{
				dbDataAdapter.SelectCommand.Transaction = Transaction.GetTransaction(Connection);
				dbDataAdapter.Fill(dataTable);
			}
			finally
			{
				if (dbDataAdapter != null)
				{
					dbDataAdapter.Dispose();
				}
			}
			return dataTable;
		}

		public static DataTable GetTableSchema(string TableName, DbConnection Connection)
		{
			return SqlUti.GetTableSchema(TableName, null, Connection);
		}

		/// <summary>
		/// Reads the column schema of tableName (or of sql when given); any exception gives null.
		/// For SQL Server it also queries each string column's declared length, one query per
		/// column.
		/// </summary>
		public static DataTable ReadTableSchema(this DbConnection connection, string tableName, string sql = null)
		{
			if (sql == null)
			{
				sql = string.Concat("SELECT * FROM ", tableName);
			}
			using (DbDataAdapter dbDataAdapter = SqlUti.DataAdapterFromConnection(sql, connection))
			{
				DataTable dataTable = new DataTable(tableName);
				dbDataAdapter.SelectCommand.Transaction = Transaction.GetTransaction(connection);
				try
				{
					dbDataAdapter.FillSchema(dataTable, SchemaType.Source);
					// The adapter's command drops the transaction after FillSchema; the length
					// queries go through GetScalarAsInt, which reattaches the current transaction
					// itself.
					dbDataAdapter.SelectCommand.Transaction = null;
					if (connection.GetType() == typeof(SqlConnection) && tableName != null)
					{
						foreach (DataColumn column in dataTable.Columns)
						{
							if (column.DataType != typeof(string))
							{
								continue;
							}
							// Declared lengths of zero or below, such as the -1 reported for MAX
							// types, leave MaxLength unchanged.
							int scalarAsInt = SqlUti.GetScalarAsInt(string.Concat("SELECT character_maximum_length FROM information_schema.columns WHERE table_name='", SqlUti.ToSql(tableName), "' and column_name='", SqlUti.ToSql(column.ColumnName), "'"), connection);
							if (scalarAsInt <= 0)
							{
								continue;
							}
							column.MaxLength = scalarAsInt;
						}
					}
				}
				catch
				{
					// Failures are swallowed and reported as a null schema.
					return null;
				}
				return dataTable;
			}
		}

		/// <summary>
		/// Cached schema lookup; with no Sql the query is "SELECT * FROM [TableName]", and a null
		/// TableName is resolved through SqlTable.
		/// </summary>
		public static DataTable GetTableSchema(string TableName, string Sql, DbConnection Connection)
		{
			DataTable schema = null;
			if (StringUti.IsNull(Sql))
			{
				Sql = string.Concat("SELECT * FROM ", SqlUti.SurroundField(TableName, Connection));
			}
			// The database name is part of the key, so the same table in two databases is cached
			// separately.
			string cacheKey = string.Concat(Connection.Database, " ", Sql);
			if (TableName == null)
			{
				TableName = SqlUti.SqlTable(Sql, Connection);
			}
			// Reads and fills the cache under ApplicationManager.Wait().
			using (ApplicationManager.Wait())
			{
				if (SqlUti.schemaCache.ContainsKey(cacheKey))
				{
					schema = SqlUti.schemaCache[cacheKey];
				}
				// A cached null, left by a failed ReadTableSchema, is treated as a miss, so the
				// schema is read again on the next call.
				if (schema == null)
				{
					schema = SqlUti.ReadTableSchema(Connection, TableName, Sql);
					SqlUti.schemaCache[cacheKey] = schema;
				}
			}
			return schema;
		}

		/// <summary>
		/// Loads the row by a literal Id column and appends it to dt; nothing happens when the id
		/// is not found.
		/// </summary>
		public static void AddRow(DataTable dt, string TableName, int Id, DbConnection Connection)
		{
			using (RecordInterface recordInterface = new RecordInterface(string.Concat("SELECT * FROM ", SqlUti.SurroundField(TableName, Connection), " WHERE Id=", Id.ToString()), Connection, false))
			{
				if (!recordInterface.Eof)
				{
					SqlUti.AddRow(dt, recordInterface);
				}
			}
		}

		public static void UpdateRow(DataTable dt, string TableName, int Id, DbConnection Connection)
		{
			using (RecordInterface recordInterface = new RecordInterface(string.Concat("SELECT * FROM ", SqlUti.SurroundField(TableName, Connection), " WHERE Id=", Id.ToString()), Connection, false))
			{
				if (!recordInterface.Eof)
				{
					SqlUti.UpdateRow(dt, recordInterface);
				}
			}
		}

		/// <summary>
		/// Copies only fields whose names match a column of dt; other fields are ignored and
		/// unmatched columns keep their defaults.
		/// </summary>
		public static void AddRow(DataTable dt, RecordInterface ri)
		{
			DataRow dataRow = dt.NewRow();
			for (int i = 0; i < ri.FieldCount; i++)
			{
				string fieldName = ri.GetFieldName(i);
				int num = dt.Columns.IndexOf(fieldName);
				if (num >= 0)
				{
					dataRow[num] = ri.GetField(i);
				}
			}
			dt.Rows.Add(dataRow);
		}

		/// <summary>
		/// Assumes the first column of dt holds the id; updates the first matching row and returns
		/// false when none matches.
		/// </summary>
		public static bool UpdateRow(DataTable dt, RecordInterface ri)
		{
			int id = ri.GetInt("Id");
			foreach (DataRow row in dt.Rows)
			{
				if (SqlUti.GetValueAsInt(row[0], 0) != id)
				{
					continue;
				}
				for (int i = 0; i < ri.FieldCount; i++)
				{
					string fieldName = ri.GetFieldName(i);
					int num = dt.Columns.IndexOf(fieldName);
					if (num >= 0)
					{
						row[num] = ri.GetField(i);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same first-column id rule as UpdateRow.
		/// </summary>
		public static bool DeleteRow(DataTable dt, int Id)
		{
			foreach (DataRow row in dt.Rows)
			{
				if (SqlUti.GetValueAsInt(row[0], 0) != Id)
				{
					continue;
				}
				// Delete followed by AcceptChanges removes the row from the table instead of
				// leaving it marked deleted; returning at once avoids continuing a foreach over
				// the modified Rows collection.
				row.Delete();
				row.AcceptChanges();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a typed SqlParameter; Size comes from MaxLength, and decimal precision and scale
		/// come from information_schema once and are then served from parameterCache.
		/// </summary>
		private static SqlParameter GetSqlParameter(string tableName, DataColumn column, DbConnection connection)
		{
			SqlParameter sqlParameter = new SqlParameter(column.ColumnName, SqlUti.GetSqlDbType(column));
			// Only Size, Precision and Scale are copied from a cached entry; the new parameter
			// itself is returned.
			if (SqlUti.parameterCache.ContainsKey(string.Concat(tableName, ",", column.ColumnName)))
			{
				SqlParameter item = SqlUti.parameterCache[string.Concat(tableName, ",", column.ColumnName)];
				sqlParameter.Size = item.Size;
				sqlParameter.Precision = item.Precision;
				sqlParameter.Scale = item.Scale;
				return sqlParameter;
			}
			if (column.MaxLength > 0)
			{
				sqlParameter.Size = column.MaxLength;
			}
			else if (column.DataType == typeof(decimal))
			{
				// This branch runs only for decimal columns without MaxLength, which are the only
				// ones cached.
				string[] strArrays = new string[] { "SELECT numeric_precision,numeric_scale FROM information_schema.columns WHERE table_name='", SqlUti.ToSql(tableName), "' and column_name='", SqlUti.ToSql(column.ColumnName), "'" };
				using (RecordInterface recordInterface = new RecordInterface(string.Concat(strArrays), connection, false))
				{
					sqlParameter.Precision = (byte)recordInterface.GetInt("numeric_precision");
					sqlParameter.Scale = (byte)recordInterface.GetInt("numeric_scale");
					SqlUti.parameterCache[string.Concat(tableName, ",", column.ColumnName)] = sqlParameter;
				}
			}
			return sqlParameter;
		}

		/// <summary>
		/// Adds one parameter for column to command. Strings longer than MaxLength are rejected
		/// with an exception before any database call, e.g. 12 characters into a column of length
		/// 10.
		/// </summary>
		public static void AddParameter(DbCommand command, DataColumn column, object value)
		{
			Color color;
			if (column.MaxLength > 0 && column.DataType == typeof(string) && !StringUti.IsNull(value as string) && (value as string).Length > column.MaxLength)
			{
				throw new Exception(string.Concat("Campo ", column.ColumnName, " troppo lungo \u00E8 contenuto in ", column.Table.TableName));
			}
			DbParameter dbParameter = null;
			// Colors are stored as a packed ARGB int for int columns and as an HTML hex string for
			// string columns, matching what GetValueAsColor reads back.
			if (value is Color)
			{
				color = (Color)value;
				if (value is Color && column.DataType == typeof(int))
				{
					value = color.ToArgb();
				}
				else if (value is Color && column.DataType == typeof(string))
				{
					value = ColorUti.ToHtmlHex(color);
				}
			}
			if (!SqlUti.helpers.ContainsKey(command.Connection.GetType()))
			{
				throw new Exception("Commands Parameters Source unknown");
			}
			dbParameter = SqlUti.helpers[command.Connection.GetType()].GetParameter(column, value, command.Connection);
			if (column.MaxLength > 0)
			{
				dbParameter.Size = column.MaxLength;
			}
			// Values ReflectUti.IsNull treats as null are written as DBNull; a plain null was
			// already turned into DBNull by the helper.
			if (value != null && ReflectUti.IsNull(value))
			{
				dbParameter.Value = DBNull.Value;
			}
			command.Parameters.Add(dbParameter);
		}

		/// <summary>
		/// Brackets the name for every connection; the connection argument is not used.
		/// </summary>
		public static string SurroundField(string Field, DbConnection Connection)
		{
			return string.Concat("[", Field, "]");
		}

		public static SqlDbType GetSqlDbType(this DataColumn dc)
		{
			return SqlUti.ConvertToDbType(dc.DataType);
		}

		/// <summary>
		/// Types missing from the table, such as byte, map to SqlDbType.Variant.
		/// </summary>
		public static SqlDbType ConvertToDbType(Type t)
		{
			if (SqlUti.typesTable == null)
			{
				SqlUti.typesTable = new Hashtable();
				SqlUti.typesTable.Add(typeof(bool), SqlDbType.Bit);
				SqlUti.typesTable.Add(typeof(short), SqlDbType.SmallInt);
				SqlUti.typesTable.Add(typeof(int), SqlDbType.Int);
				SqlUti.typesTable.Add(typeof(long), SqlDbType.BigInt);
				SqlUti.typesTable.Add(typeof(float), SqlDbType.Float);
				SqlUti.typesTable.Add(typeof(double), SqlDbType.Float);
				SqlUti.typesTable.Add(typeof(decimal), SqlDbType.Decimal);
				SqlUti.typesTable.Add(typeof(string), SqlDbType.NVarChar);
				SqlUti.typesTable.Add(typeof(DateTime), SqlDbType.DateTime);
				SqlUti.typesTable.Add(typeof(byte[]), SqlDbType.VarBinary);
				SqlUti.typesTable.Add(typeof(Guid), SqlDbType.UniqueIdentifier);
			}
			try
			{
				// A missing key makes the Hashtable indexer return null, and unboxing null throws;
				// the catch turns that into the Variant fallback.
				return (SqlDbType)SqlUti.typesTable[t];
			}
			catch
			{
			}
			return SqlDbType.Variant;
		}

		/// <summary>
		/// Any failure of "SELECT 1", including a closed connection, gives false.
		/// </summary>
		public static bool IsActive(this DbConnection Connection)
		{
			try
			{
				SqlUti.GetScalarAsInt("SELECT 1", Connection);
				return true;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Closes an open connection and swallows any error from Close.
		/// </summary>
		public static void CloseSecure(this DbConnection Connection)
		{
			if (Connection.State == ConnectionState.Closed)
			{
				return;
			}
			try
			{
				Connection.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Converts o to t with the GetValueAs methods; double and float pass through decimal, and
		/// enums are parsed from o.ToString(), so both "2" and a member name work. Other types
		/// throw "TypeConverter not found".
		/// </summary>
		public static object Convert(object o, Type t)
		{
			if (t == typeof(bool))
			{
				return SqlUti.GetValueAsBool(o);
			}
			if (t == typeof(int))
			{
				return SqlUti.GetValueAsInt(o, 0);
			}
			if (t == typeof(double))
			{
				return (double)SqlUti.GetValueAsDecimal(o);
			}
			if (t == typeof(float))
			{
				return (float)SqlUti.GetValueAsDecimal(o);
			}
			if (t == typeof(decimal))
			{
				return SqlUti.GetValueAsDecimal(o);
			}
			if (t == typeof(string))
			{
				return SqlUti.GetValueAsString(o);
			}
			if (t == typeof(DateTime))
			{
				return SqlUti.GetValueAsDateTime(o);
			}
			if (t == typeof(byte))
			{
				return (byte)SqlUti.GetValueAsInt(o, 0);
			}
			if (!t.IsEnum)
			{
				throw new Exception(string.Concat("TypeConverter not found for type ", t.Name));
			}
			// Enum.Parse accepts a member name or its numeric text and throws for anything else.
			return Enum.Parse(t, o.ToString());
		}

		/// <summary>
		/// Returns the first row as a name-to-value dictionary, or null when the query returns no
		/// row.
		/// </summary>
		public static Dictionary<string, object> GetRecord(string Sql, DbConnection Connection)
		{
			Dictionary<string, object> objs;
			using (RecordInterface recordInterface = new RecordInterface(Sql, Connection, false))
			{
				if (recordInterface.Eof)
				{
					objs = null;
				}
				else
				{
					Dictionary<string, object> strs = new Dictionary<string, object>();
					for (int i = 0; i < recordInterface.FieldCount; i++)
					{
						strs[recordInterface.GetFieldName(i)] = recordInterface.GetField(i);
					}
					objs = strs;
				}
			}
			return objs;
		}

		/// <summary>
		/// The cache helpers below share the static cache with no expiry.
		/// </summary>
		public static bool HasCache(string Key)
		{
			return SqlUti.cache.ContainsKey(Key);
		}

		/// <summary>
		/// A missing key gives default(resultType); a stored value of another type throws
		/// InvalidCastException.
		/// </summary>
		public static resultType GetCache<resultType>(string Key)
		{
			if (SqlUti.cache.ContainsKey(Key))
			{
				return (resultType)SqlUti.cache[Key];
			}
			return default(resultType);
		}

		/// <summary>
		/// Returns the stored value so a caller can cache and use a result in one expression.
		/// </summary>
		public static resultType SetCache<resultType>(string Key, resultType value)
		{
			SqlUti.cache[Key] = value;
			return value;
		}

		/// <summary>
		/// Extension form of the other GetRecord with the same behaviour.
		/// </summary>
		public static Dictionary<string, object> GetRecord(this DbConnection Connection, string sql)
		{
			Dictionary<string, object> objs;
			using (RecordInterface recordInterface = new RecordInterface(sql, Connection, false))
			{
				if (recordInterface.Eof)
				{
					objs = null;
				}
				else
				{
					Dictionary<string, object> strs = new Dictionary<string, object>();
					for (int i = 0; i < recordInterface.FieldCount; i++)
					{
						strs[recordInterface.GetFieldName(i)] = recordInterface.GetField(i);
					}
					objs = strs;
				}
			}
			return objs;
		}

		/// <summary>
		/// Lazy: each row becomes an ElasticObject holding every field by name; the reader stays
		/// open until enumeration ends.
		/// </summary>
		public static IEnumerable<object> GetRecords(this DbConnection connection, string sql)
		{
			using (RecordInterface recordInterface = new RecordInterface(sql, connection, false))
			{
				foreach (RecordReader recordReader in recordInterface)
				{
					ElasticObject elasticObject = new ElasticObject();
					for (int i = 0; i < recordInterface.FieldCount; i++)
					{
						elasticObject.Add(recordInterface.GetFieldName(i), recordInterface.GetField(i));
					}
					yield return elasticObject;
				}
			}
		}

		/// <summary>
		/// DataColumnCollection finds names ignoring case, so with caseSensitive the found column's
		/// exact name is compared: a column "Id" matches "id" only when caseSensitive is false.
		/// </summary>
		public static bool Contains(this DataColumnCollection columns, string fieldName, bool caseSensitive)
		{
			if (!columns.Contains(fieldName))
			{
				return false;
			}
			DataColumn item = columns[fieldName];
			if (item == null)
			{
				return false;
			}
			if (caseSensitive && !(item.ColumnName == fieldName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reopens only a Closed or Broken connection; Close first resets a broken one, and errors
		/// from Open propagate.
		/// </summary>
		public static void Check(this DbConnection connection)
		{
			if (connection.State != ConnectionState.Closed && connection.State != ConnectionState.Broken)
			{
				return;
			}
			try
			{
				connection.Close();
			}
			catch
			{
			}
			connection.Open();
		}

		/// <summary>
		/// Loads the row whose Id column equals id into obj's attributed members; an id of 0 or a
		/// missing row leaves obj unchanged.
		/// </summary>
		public static void LoadFromDb(string tableName, object obj, DbConnection connection, int id, Dictionary<object, double> vScale = null)
		{
			if (obj == null)
			{
				return;
			}
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			// The schema is still read and cached when id is 0.
			if (id == 0)
			{
				return;
			}
			using (RecordInterface recordInterface = new RecordInterface(string.Concat("SELECT * FROM [", tableName, "] WHERE Id=", id.ToString()), connection, false))
			{
				if (recordInterface.Eof)
				{
					return;
				}
				SqlUti.LoadMembers(recordInterface, obj, tableSchema, null, vScale);
			}
		}

		/// <summary>
		/// Copies record fields into the members of obj that carry Name, Serialize or Visible
		/// attributes; nested objects are filled recursively, with path prefixing the column names
		/// of their members.
		/// </summary>
		private static void LoadMembers(RecordInterface record, object obj, DataTable schema, string path, Dictionary<object, double> scale = null)
		{
			if (obj == null)
			{
				return;
			}
			foreach (MemberInfo member in ReflectUti.EnumFields(obj.GetType(), MemberFlags, false))
			{
				// Members without one of these attributes never take part in loading.
				if (!ReflectUti.HasAttribute<NameAttribute>(member) && !ReflectUti.HasAttribute<SerializeAttribute>(member) && !ReflectUti.HasAttribute<VisibleAttribute>(member))
				{
					continue;
				}
				string name = ReflectUti.Name(member, path, true, false);
				if (record.FieldExists(name))
				{
					object field = record.GetField(name);
					// The Id member is assigned even when the field holds DBNull; other members
					// are skipped when their field is null or DBNull.
					if (name.Equals("Id", StringComparison.CurrentCultureIgnoreCase))
					{
						ReflectUti.SetValue(member, obj, field);
					}
					else if (field != null && field != DBNull.Value)
					{
						object value = field;
						if (ReflectUti.FieldType(member) == typeof(Color))
						{
							value = SqlUti.GetValueAsColor(value);
						}
						// A value whose type cannot be assigned to the member writes null instead,
						// e.g. a boxed int for a decimal member; assignable values are scaled
						// through MathUti.ScaleValue with the member's ScaleAttribute and the
						// scale map.
						value = (ReflectUti.FieldType(member).IsAssignableFrom(value.GetType()) ? MathUti.ScaleValue(value, ReflectUti.Attribute<ScaleAttribute>(member), scale, true) : null);
						ReflectUti.SetValue(member, obj, value);
					}
				}
				else if (!DataInterfaceBase<Record>.IsBasicType(ReflectUti.FieldType(member)) && ReflectUti.HasAttribute<SerializeAttribute>(member))
				{
					// Only non-basic members marked Serialize are descended into; a null nested
					// object ends the recursion in LoadMembers.
					SqlUti.LoadMembers(record, ReflectUti.GetValue(member, obj), schema, name, scale);
				}
			}
		}

		/// <summary>
		/// Saves obj's attributed members through a DataInterface record and returns the id that
		/// Record.Save returns.
		/// </summary>
		public static int SaveOnDb(string tableName, object obj, DbConnection connection, int id = 0, Dictionary<object, double> vScale = null, bool preferSerialize = false)
		{
			if (obj == null)
			{
				return id;
			}
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			string str = SqlUti.IdentityField(tableSchema);
			// When no id is given (0 or a null marker), it is read from obj's identity member.
			if (!StringUti.IsNull(str) && (id == 0 || Defs.IsNull(id)))
			{
				id = ReflectUti.GetValue<int>(obj, str, MemberFlags);
			}
			using (DataInterface dataInterface = new DataInterface(tableName, connection))
			{
				Record record = dataInterface.GetRecord(null, false);
				SqlUti.SaveMembers(record, obj, tableSchema, null, vScale, preferSerialize);
				return record.Save(id, false);
			}
		}

		/// <summary>
		/// Writes each attributed basic-typed member into record under its column name, recursing
		/// into non-basic members marked Serialize with their name as path.
		/// </summary>
		private static void SaveMembers(Record record, object obj, DataTable schema, string path, Dictionary<object, double> scale = null, bool preferSerialize = false)
		{
			if (obj == null)
			{
				return;
			}
			foreach (MemberInfo member in ReflectUti.EnumFields(obj.GetType(), MemberFlags, false))
			{
				if (!ReflectUti.HasAttribute<NameAttribute>(member) && !ReflectUti.HasAttribute<SerializeAttribute>(member) && !ReflectUti.HasAttribute<VisibleAttribute>(member))
				{
					continue;
				}
				string name = ReflectUti.Name(member, path, true, preferSerialize);
				// The Id member is never written; the key is handled by Record.Save.
				if (name.Equals("Id", StringComparison.CurrentCultureIgnoreCase))
				{
					continue;
				}
				if (!ReflectUti.HasAttribute<NoSerializeAttribute>(member) && DataInterfaceBase<Record>.IsBasicType(ReflectUti.FieldType(member)))
				{
					// Members marked invisible, and members with no column in the schema, are
					// skipped.
					if (ReflectUti.HasAttribute<VisibleAttribute>(member) && !ReflectUti.Attribute<VisibleAttribute>(member).visible || !schema.Columns.Contains(name))
					{
						continue;
					}
					object value = ReflectUti.GetValue(member, obj);
					if (ReflectUti.IsNull(value))
					{
						record[name] = null;
						continue;
					}
					object scaled = MathUti.ScaleValue(value, ReflectUti.Attribute<ScaleAttribute>(member), scale, false);
					SerializeAttribute serializeAttribute = ReflectUti.Attribute<SerializeAttribute>(member);
					// With a decimals setting the scaled value is rounded to that count after
					// MathUti.ScaleDecimals adjusts it for the member's scale.
					if (serializeAttribute != null && !ReflectUti.IsNull(serializeAttribute.decimals))
					{
						scaled = MathUti.Round(SqlUti.GetValueAsDecimal(scaled), MathUti.ScaleDecimals(serializeAttribute.decimals.Value, ReflectUti.Attribute<ScaleAttribute>(member), scale, false));
					}
					record[name] = scaled;
					continue;
				}
				// Reached for NoSerialize members too, but only non-basic types marked Serialize
				// recurse.
				if (!DataInterfaceBase<Record>.IsBasicType(ReflectUti.FieldType(member)) && ReflectUti.HasAttribute<SerializeAttribute>(member))
				{
					SqlUti.SaveMembers(record, ReflectUti.GetValue(member, obj), schema, name, scale, false);
				}
			}
		}

		/// <summary>
		/// Returns null for a connection type with no registered helper.
		/// </summary>
		public static string Enclose(this DbConnection connection, string name)
		{
			Type type = connection.GetType();
			if (SqlUti.helpers.ContainsKey(type))
			{
				return SqlUti.helpers[type].Enclose(name);
			}
			return null;
		}

		/// <summary>
		/// Reads the object by the schema's identity column; the table name is used as given.
		/// </summary>
		public static T GetObject<T>(this DbConnection connection, string tableName, int id) where T : class
		{
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			return connection.GetObject<T>(string.Format("SELECT * FROM {0} WHERE {1}={2}", tableName, SqlUti.IdentityField(tableSchema), id));
		}

		public static T GetObject<T>(this DbConnection connection, string tableName, string @where) where T : class
		{
			// The table name is bracketed here and the where clause added verbatim; a null or
			// empty where selects every row and the first one wins.
			return connection.GetObject<T>("SELECT * FROM [" + tableName + "]" + (!StringUti.IsNull(@where) ? string.Concat(" WHERE ", @where) : null));
		}

		/// <summary>
		/// FirstOrDefault stops after one row, which disposes the iterator and its reader.
		/// </summary>
		public static T GetObject<T>(this DbConnection connection, string sql) where T : class
		{
			return connection.GetObjects<T>(sql).FirstOrDefault();
		}

		public static bool GetObject<T>(this DbConnection connection, string tableName, int id, T obj) where T : class
		{
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			return connection.GetObject<T>(string.Format("SELECT * FROM {0} WHERE {1}={2}", tableName, SqlUti.IdentityField(tableSchema), id), obj);
		}

		public static bool GetObject<T>(this DbConnection connection, string tableName, string @where, T obj) where T : class
		{
			return connection.GetObject<T>("SELECT * FROM [" + tableName + "]" + (!StringUti.IsNull(@where) ? string.Concat(" WHERE ", @where) : null), obj);
		}

		/// <summary>
		/// Fills an existing instance from the first row and returns true; with no rows it returns
		/// false and leaves o untouched.
		/// </summary>
		public static bool GetObject<T>(this DbConnection connection, string sql, T o) where T : class
		{
			using (RecordInterface recordInterface = new RecordInterface(sql, connection, false))
			{
				foreach (RecordReader recordReader in recordInterface)
				{
					recordReader.GetRecord(o, true);
					// IAfterLoadDb takes precedence: an object implementing both interfaces gets
					// only that OnAfterLoad call.
					IAfterLoadDb afterLoadDb = o as IAfterLoadDb;
					if (afterLoadDb != null)
					{
						afterLoadDb.OnAfterLoad();
					}
					else
					{
						ISerializable_AfterLoad serializableAfterLoad = o as ISerializable_AfterLoad;
						if (serializableAfterLoad != null)
						{
							serializableAfterLoad.OnAfterLoad();
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Lazy: creates a new T per row through ReflectUti.Create, fills it and runs the same
		/// after-load hooks as GetObject.
		/// </summary>
		public static IEnumerable<T> GetObjects<T>(this DbConnection connection, string sql)
		{
			using (RecordInterface recordInterface = new RecordInterface(sql, connection, false))
			{
				foreach (RecordReader recordReader in recordInterface)
				{
					T fromType = (T)(ReflectUti.Create(typeof(T)));
					recordReader.GetRecord(fromType, true);
					if (fromType is IAfterLoadDb)
						((IAfterLoadDb)fromType).OnAfterLoad();
					else if (fromType is ISerializable_AfterLoad)
						((ISerializable_AfterLoad)fromType).OnAfterLoad();
					yield return fromType;
				}
			}
		}

		/// <summary>True when name is a view of the connection's database.</summary>
		public static bool IsView(string name, DbConnection connection)
		{
			// Views are matched on TABLE_NAME alone, so a view with that name in any schema
			// counts.
			using (DbCommand command = connection.CreateCommand())
			{
				command.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME=@name";
				command.Transaction = Transaction.GetTransaction(connection);
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@name";
				parameter.Value = name;
				command.Parameters.Add(parameter);
				return System.Convert.ToInt32(command.ExecuteScalar()) != 0;
			}
		}

		/// <summary>
		/// Table and where clause are inserted verbatim into "SELECT * FROM".
		/// </summary>
		public static IEnumerable<T> GetObjects<T>(this DbConnection connection, string table, string @where)
		{
			return
				connection.GetObjects<T>("SELECT * FROM " + table + " " +
										 (!StringUti.IsNull(@where) ? (" WHERE " + @where) : ""));
		}

		/// <summary>
		/// Joins ids with commas, so [3,7] gives "3,7". An empty sequence gives "((0))", which
		/// keeps an IN (...) list valid and matches only an id of 0.
		/// </summary>
		public static string IdListToSql(this IEnumerable<int> ids)
		{
			string idList = null;
			using (IEnumerator<int> enumerator = ids.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int current = enumerator.Current;
					if (idList != null)
					{
						idList = string.Concat(idList, ",");
					}
					idList = string.Concat(idList, current.ToString());
				}
			}
			if (StringUti.IsNull(idList))
			{
				idList = "((0))";
			}
			return idList;
		}

		/// <summary>
		/// SQL Server gets "@" plus the column name; other providers get a single space.
		/// </summary>
		internal static string ParameterName(string columnName, DbConnection connection)
		{
			string str = " ";
			if (connection is SqlConnection)
			{
				str = string.Concat("@", columnName);
			}
			return str;
		}

		/// <summary>
		/// null values and names missing from the schema are skipped, so those columns get the
		/// database default.
		/// </summary>
		private static void AddInsertValue(DataTable schema, DbCommand command, string fieldName, object value, ref string fields, ref string values)
		{
			if (value == null)
			{
				return;
			}
			DbConnection connection = command.Connection;
			DataColumn item = schema.Columns[fieldName];
			if (item == null)
			{
				return;
			}
			SqlUti.AddParameter(command, item, value);
			SqlUti.AppendInsertField(SqlUti.ParameterName(item.ColumnName, connection), ref fields, ref values, fieldName, connection);
		}

		/// <summary>
		/// An id of 0 or a null marker inserts; any other id updates that row.
		/// </summary>
		public static void Save(this DbConnection connection, string tableName, int id, Dictionary<string, object> values)
		{
			if (Defs.IsNull(id) || id == 0)
			{
				connection.Insert(tableName, values, int.MaxValue);
				return;
			}
			connection.Update(tableName, id, values);
		}

		/// <summary>
		/// Updates the row whose identity column equals id.
		/// </summary>
		public static void Update(this DbConnection connection, string tableName, int id, Dictionary<string, object> values)
		{
			string identityField = SqlUti.IdentityField(SqlUti.GetTableSchema(tableName, connection));
			// With a null-marker id, the key is taken from the "Id" entry or the identity entry
			// and removed from the caller's dictionary.
			if (Defs.IsNull(id) && values.ContainsKey("Id"))
			{
				id = (int)ReflectUti.ConvertTo(values["Id"], typeof(int));
				values.Remove("Id");
			}
			if (Defs.IsNull(id) && values.ContainsKey(identityField))
			{
				id = (int)ReflectUti.ConvertTo(values[identityField], typeof(int));
				values.Remove(identityField);
			}
			connection.Update(tableName, string.Format("{0}={1}", identityField, id), values);
		}

		public static void Update(this DbConnection connection, string tableName, int id, string fieldName, object value)
		{
			string str = SqlUti.IdentityField(SqlUti.GetTableSchema(tableName, connection));
			connection.Update(tableName, string.Format("{0}={1}", str, id), new Dictionary<string, object>()
			{
				{ fieldName, value }
			});
		}

		public static void Update(this DbConnection connection, string tableName, string @where, string fieldName, object value)
		{
			connection.Update(tableName, @where, new Dictionary<string, object>()
			{
				{ fieldName, value }
			});
		}

		public static void Update(this DbConnection connection, string tableName, string @where, Dictionary<string, object> values)
		{
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			string identityField = SqlUti.IdentityField(tableSchema);
			tableName = SqlUti.SurroundField(tableName, connection);
			bool first = true;
			using (DbCommand dbCommand = connection.CreateCommand())
			{
				dbCommand.Transaction = Transaction.GetTransaction(connection);
				string sql = string.Concat("UPDATE ", tableName, " SET ");
				// The identity column is never assigned, even when the dictionary holds it.
				foreach (KeyValuePair<string, object> keyValuePair in
					from t in values
					where t.Key != identityField
					select t)
				{
					DataColumn item = tableSchema.Columns[keyValuePair.Key];
					// SqlText values are written as SQL text (after ToSql doubles apostrophes)
					// instead of being passed as a parameter.
					SqlUti.SqlText sqlText = keyValuePair.Value as SqlUti.SqlText;
					if (sqlText == null)
					{
						object value = keyValuePair.Value;
						// A null-marker DateTime and Defs.TNull are stored as database NULL.
						if ((value is DateTime && ((DateTime)value).IsNull()) || value is Defs.TNull)
						{
							SqlUti.AddParameter(dbCommand, item, DBNull.Value);
						}
						else
						{
							SqlUti.AddParameter(dbCommand, item, value);
						}
						SqlUti.AppendAssignment(item.ColumnName, SqlUti.ParameterName(item.ColumnName, connection), ref sql, ref first, connection);
					}
					else
					{
						SqlUti.AppendAssignment(item.ColumnName, SqlUti.ToSql(sqlText.value), ref sql, ref first, connection);
					}
				}
				// Audit columns are filled only when the table has them and the caller did not
				// supply them: LDate gets UTC now.
				if (tableSchema.Columns.IndexOf("LDate") >= 0 && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "LDate"))
				{
					DataColumn dataColumn = tableSchema.Columns["LDate"];
					SqlUti.AddParameter(dbCommand, dataColumn, DateTime.UtcNow);
					SqlUti.AppendAssignment(dataColumn.ColumnName, SqlUti.ParameterName(dataColumn.ColumnName, connection), ref sql, ref first, connection);
				}
				// LUser and Category get UserUti.idUser only when that id is set.
				if (!Defs.IsNull(UserUti.idUser) && tableSchema.Columns.Contains("LUser") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "LUser"))
				{
					DataColumn userColumn = tableSchema.Columns["LUser"];
					SqlUti.AddParameter(dbCommand, userColumn, UserUti.idUser);
					SqlUti.AppendAssignment(userColumn.ColumnName, SqlUti.ParameterName(userColumn.ColumnName, connection), ref sql, ref first, connection);
				}
				if (!Defs.IsNull(UserUti.idUser) && tableSchema.Columns.Contains("Category") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "Category"))
				{
					DataColumn categoryColumn = tableSchema.Columns["Category"];
					SqlUti.AddParameter(dbCommand, categoryColumn, UserUti.idUser);
					SqlUti.AppendAssignment(categoryColumn.ColumnName, SqlUti.ParameterName(categoryColumn.ColumnName, connection), ref sql, ref first, connection);
				}
				if (!StringUti.IsNull(@where))
				{
					sql = string.Concat(sql, " WHERE ", @where);
				}
				dbCommand.CommandText = sql;
				// Prepare runs after all parameters are added, so their types and sizes are fixed
				// before ExecuteLogged runs the command.
				dbCommand.Prepare();
				SqlUti.ExecuteLogged(dbCommand);
			}
		}

		/// <summary>
		/// Logs the innermost exception's type, source and stack trace to file, then rethrows the
		/// original exception with its stack intact.
		/// </summary>
		internal static void ExecuteLogged(this DbCommand command)
		{
			try
			{
				command.ExecuteNonQuery();
			}
			catch (Exception exception1)
			{
				Exception exception2 = DaltaraUti.InnerestException(exception1);
				Debug.File(string.Concat(new string[] { exception2.GetType().Name, "!", exception2.GetType().FullName, "\r\n", exception2.Source, "\r\n", exception2.StackTrace }));
				// A bare throw keeps the original stack trace for callers.
				throw;
			}
		}

		internal static void AppendAssignment(string fieldName, object value, ref string sql, ref bool first, DbConnection connection)
		{
			sql = string.Concat(sql, (first ? " " : ","));
			first = false;
			object text = (value == null || value == DBNull.Value ? "NULL" : value);
			sql = string.Concat(sql, SqlUti.SurroundField(fieldName, connection), "=", (text != null ? text.ToString() : null));
		}

		/// <summary>
		/// A null-marker id inserts and returns the new id; any other id updates that row and
		/// returns it unchanged.
		/// </summary>
		public static int Save(this DbConnection connection, string tableName, object obj, int id = int.MaxValue, bool recursive = false)
		{
			if (Defs.IsNull(id))
			{
				return connection.Insert(tableName, obj, int.MaxValue, false);
			}
			connection.Update(tableName, obj, id, false);
			return id;
		}

		/// <summary>
		/// Inserts one row from values and returns its id. Non-auto-increment keys come from MAX+1
		/// inside a Transaction, or from id when given; auto-increment keys come from
		/// SCOPE_IDENTITY in the same batch.
		/// </summary>
		public static int Insert(this DbConnection connection, string tableName, Dictionary<string, object> values, int id = int.MaxValue)
		{
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			string identityField = SqlUti.IdentityField(tableSchema);
			tableName = SqlUti.SurroundField(tableName, connection);
			int num = 0;
			// An identity value in the dictionary is used as the id and removed, so it is not
			// inserted twice.
			if (Defs.IsNull(id) && values.ContainsKey(identityField))
			{
				id = (int)ReflectUti.ConvertTo(values[identityField], typeof(int));
				values.Remove(identityField);
			}
			// Auto-increment tables skip the Transaction because the server assigns the key.
			bool autoIncrement = tableSchema.Columns[identityField].AutoIncrement;
			Transaction transaction = (autoIncrement ? null : new Transaction(connection, true));
			try
			{
				// With MAX(Id) = 41 and no id given, num is 42 and the text becomes "INSERT INTO
				// [Orders] (Id,[Name]) VALUES (42,@Name)".
				if (!autoIncrement && !tableSchema.Columns[identityField].AutoIncrement)
				{
					int scalarAsInt = SqlUti.GetScalarAsInt(string.Concat("SELECT MAX(", connection.Enclose(identityField), ") FROM ", tableName), connection);
					num = (Defs.IsNull(id) ? scalarAsInt + 1 : id);
				}
				else
				{
					num = id;
				}
				string sqlFields = string.Empty;
				string sqlValues = string.Empty;
				using (DbCommand dbCommand = connection.CreateCommand())
				{
					dbCommand.Transaction = Transaction.GetTransaction(connection);
					foreach (KeyValuePair<string, object> value in values)
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, value.Key, value.Value, ref sqlFields, ref sqlValues);
					}
					// Audit columns mirror Update: Created and LDate get UTC now, and CUser,
					// Author, LUser and Category get UserUti.idUser when it is set, each only if
					// present and not supplied.
					if (tableSchema.Columns.Contains("Created") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "Created"))
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, "Created", DateTime.UtcNow, ref sqlFields, ref sqlValues);
					}
					if (tableSchema.Columns.Contains("LDate") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "LDate"))
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, "LDate", DateTime.UtcNow, ref sqlFields, ref sqlValues);
					}
					if (!Defs.IsNull(UserUti.idUser) && tableSchema.Columns.Contains("CUser") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "CUser"))
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, "CUser", UserUti.idUser, ref sqlFields, ref sqlValues);
					}
					if (!Defs.IsNull(UserUti.idUser) && tableSchema.Columns.Contains("Author") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "Author"))
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, "Author", UserUti.idUser, ref sqlFields, ref sqlValues);
					}
					if (!Defs.IsNull(UserUti.idUser) && tableSchema.Columns.Contains("LUser") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "LUser"))
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, "LUser", UserUti.idUser, ref sqlFields, ref sqlValues);
					}
					if (!Defs.IsNull(UserUti.idUser) && tableSchema.Columns.Contains("Category") && !ReflectUti.Contains<KeyValuePair<string, object>>(values, t => t.Key == "Category"))
					{
						SqlUti.AddInsertValue(tableSchema, dbCommand, "Category", UserUti.idUser, ref sqlFields, ref sqlValues);
					}
					// Field and value lists start with a comma; the explicit-key form relies on it
					// after the identity, and the auto-increment form drops it with Substring(1),
					// so at least one field must have been added.
					string sql = (!autoIncrement ? string.Concat(new string[] { "INSERT INTO ", tableName, " (", identityField, sqlFields, ") VALUES (", num.ToString(), sqlValues, ")" }) : string.Concat(new string[] { "INSERT INTO ", tableName, " (", sqlFields.Substring(1), ") VALUES (", sqlValues.Substring(1), ")SELECT SCOPE_IDENTITY()" }));
					dbCommand.CommandText = sql;
					dbCommand.Prepare();
					if (!autoIncrement)
					{
						SqlUti.ExecuteLogged(dbCommand);
					}
					else
					{
						num = SqlUti.GetValueAsInt(dbCommand.ExecuteScalar(), 0);
					}
				}
				// Commit runs only after the insert succeeded; the finally disposes the
				// Transaction in every case.
				if (transaction != null)
				{
					transaction.Commit();
				}
			}
			finally
			{
				if (transaction != null)
				{
					transaction.Dispose();
				}
			}
			return num;
		}

		/// <summary>
		/// Gathers members whose ReflectUti.Name matches a schema column, storing null markers as
		/// DBNull, and updates the row; nothing runs when no member matches.
		/// </summary>
		public static void Update(this DbConnection connection, string tableName, object obj, int id = int.MaxValue, bool recursive = false)
		{
			if (obj == null)
			{
				return;
			}
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			Type type = obj.GetType();
			Dictionary<string, object> values = new Dictionary<string, object>();
			using (IEnumerator<MemberInfo> enumerator = ReflectUti.EnumFields(type, MemberFlags, recursive).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MemberInfo current = enumerator.Current;
					string name = ReflectUti.Name(current, null, false, true);
					if (!StringUti.IsNull(name) && tableSchema.Columns.Contains(name))
					{
						object value = ReflectUti.GetValue(current, obj);
						// The identity member is collected too, but the core Update never assigns
						// the identity column.
						values[name] = (ReflectUti.IsNull(value) ? DBNull.Value : value);
					}
				}
			}
			if (values.Count == 0)
			{
				return;
			}
			connection.Update(tableName, id, values);
		}

		/// <summary>
		/// Inserts an object's mapped members and returns the new id, or Defs.Null when obj is null
		/// or nothing maps.
		/// </summary>
		public static int Insert(this DbConnection connection, string tableName, object obj, int id = int.MaxValue, bool recursive = false)
		{
			if (obj == null)
			{
				return (int)Defs.Null;
			}
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			string identityField = SqlUti.IdentityField(tableSchema);
			Type type = obj.GetType();
			Dictionary<string, object> values = new Dictionary<string, object>();
			using (IEnumerator<MemberInfo> enumerator = ReflectUti.EnumFields(type, MemberFlags, recursive).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MemberInfo current = enumerator.Current;
					string name = ReflectUti.Name(current, null, false, true);
					if (!StringUti.IsNull(name) && tableSchema.Columns.Contains(name) && name != identityField)
					{
						object value = ReflectUti.GetValue(current, obj);
						// Members holding a null marker are left out, so their columns get
						// database defaults.
						if (!StringUti.IsNull(name) && !ReflectUti.IsNull(value))
						{
							values[name] = value;
						}
					}
				}
			}
			if (values.Count == 0)
			{
				return (int)Defs.Null;
			}
			return connection.Insert(tableName, values, id);
		}

		public static void Insert<T>(this DbConnection connection, string tableName, List<T> list, bool recursive = false)
		{
			if (list == null || list.Count == 0)
			{
				return;
			}
			Type type = connection.GetType();
			if (!SqlUti.helpers.ContainsKey(type))
			{
				return;
			}
			SqlHelper helper = SqlUti.helpers[type];
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			string identityField = SqlUti.IdentityField(tableSchema);
			tableName = SqlUti.SurroundField(tableName, connection);
			Dictionary<string, MemberInfo> members = new Dictionary<string, MemberInfo>();
			using (IEnumerator<MemberInfo> enumerator = ReflectUti.EnumFields(typeof(T), MemberFlags, recursive).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MemberInfo current = enumerator.Current;
					string name = ReflectUti.Name(current, null, false, true);
					if (!StringUti.IsNull(name) && tableSchema.Columns.Contains(name) && name != identityField)
					{
						members[name] = current;
					}
				}
			}
			// For non-auto-increment tables all rows share one Transaction and receive consecutive
			// keys: with MAX(Id) = 41, three items get 42, 43 and 44.
			bool autoIncrement = tableSchema.Columns[identityField].AutoIncrement;
			Transaction transaction = (autoIncrement ? null : new Transaction(connection, true));
			try
			{
				int num = int.MaxValue;
				if (!autoIncrement)
				{
					num = SqlUti.GetScalarAsInt(string.Concat("SELECT MAX(", connection.Enclose(identityField), ") FROM ", tableName), connection) + 1;
				}
				StringBuilder stringBuilder = new StringBuilder();
				using (DbCommand dbCommand = connection.CreateCommand())
				{
					dbCommand.Transaction = Transaction.GetTransaction(connection);
					stringBuilder.Append(string.Concat("INSERT INTO ", tableName, " ("));
					bool first = true;
					foreach (DataColumn column in tableSchema.Columns)
					{
						if (!column.AutoIncrement)
						{
							if (!first)
							{
								stringBuilder.Append(",");
							}
							stringBuilder.Append(SqlUti.SurroundField(column.ColumnName, connection));
							first = false;
						}
					}
					stringBuilder.Append(") VALUES (");
					Dictionary<string, DbParameter> parameters = new Dictionary<string, DbParameter>();
					foreach (DataColumn dataColumn in tableSchema.Columns)
					{
						if (dataColumn.AutoIncrement)
						{
							continue;
						}
						// Parameters.Count doubles as the position, so the first value has no
						// leading comma and is named @par0.
						if (parameters.Count > 0)
						{
							stringBuilder.Append(",");
						}
						string parameterName = string.Format("@par{0}", parameters.Count);
						stringBuilder.Append(parameterName);
						DbParameter parameter = helper.GetParameter(parameterName, connection);
						parameter.DbType = SqlUti.GetDbType(dataColumn);
						// String columns map to AnsiString in ToDbType, so their parameters take
						// the column's MaxLength as Size.
						if (parameter.DbType == DbType.String || parameter.DbType == DbType.AnsiString)
						{
							parameter.Size = dataColumn.MaxLength;
						}
						parameters[dataColumn.ColumnName] = parameter;
						dbCommand.Parameters.Add(parameter);
					}
					stringBuilder.Append(")");
					dbCommand.CommandText = stringBuilder.ToString();
					dbCommand.Prepare();
					// Each item starts from all-DBNull parameters, so columns with no member or a
					// null-marker value are inserted as NULL.
					foreach (T t in list)
					{
						bool hasIdentity = false;
						foreach (DbParameter dbParameter in parameters.Values)
						{
							dbParameter.Value = DBNull.Value;
						}
						foreach (KeyValuePair<string, MemberInfo> keyValuePair in members)
						{
							if (parameters.ContainsKey(keyValuePair.Key))
							{
								object value = ReflectUti.GetValue(keyValuePair.Value, t);
								if (!ReflectUti.IsNull(value))
								{
									parameters[keyValuePair.Key].Value = value;
								}
							}
							if (keyValuePair.Key != identityField)
							{
								continue;
							}
							hasIdentity = true;
						}
						// Members exclude the identity column, so every item receives the next
						// generated key.
						if (!hasIdentity && parameters.ContainsKey(identityField))
						{
							parameters[identityField].Value = num;
							num = num + 1;
						}
						SqlUti.ExecuteLogged(dbCommand);
					}
				}
				if (transaction != null)
				{
					transaction.Commit();
				}
			}
			finally
			{
				if (transaction != null)
				{
					transaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Same as the generic list insert, but each row is a dictionary; keys that are not columns
		/// are ignored and null values become DBNull.
		/// </summary>
		public static void Insert(this DbConnection connection, string tableName, List<Dictionary<string, object>> list)
		{
			if (list == null || list.Count == 0)
			{
				return;
			}
			Type type = connection.GetType();
			if (!SqlUti.helpers.ContainsKey(type))
			{
				return;
			}
			SqlHelper helper = SqlUti.helpers[type];
			DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
			tableName = SqlUti.SurroundField(tableName, connection);
			string identityField = SqlUti.IdentityField(tableSchema);
			bool autoIncrement = tableSchema.Columns[identityField].AutoIncrement;
			Transaction transaction = (autoIncrement ? null : new Transaction(connection, true));
			try
			{
				int num = int.MaxValue;
				if (!autoIncrement)
				{
					num = SqlUti.GetScalarAsInt(string.Concat("SELECT MAX(", connection.Enclose(identityField), ") FROM ", tableName), connection) + 1;
				}
				StringBuilder stringBuilder = new StringBuilder();
				using (DbCommand dbCommand = connection.CreateCommand())
				{
					dbCommand.Transaction = Transaction.GetTransaction(connection);
					stringBuilder.Append(string.Concat("INSERT INTO ", tableName, " ("));
					bool first = true;
					foreach (DataColumn column in tableSchema.Columns)
					{
						if (!column.AutoIncrement)
						{
							if (!first)
							{
								stringBuilder.Append(",");
							}
							stringBuilder.Append(SqlUti.SurroundField(column.ColumnName, connection));
							first = false;
						}
					}
					stringBuilder.Append(") VALUES (");
					Dictionary<string, DbParameter> parameters = new Dictionary<string, DbParameter>();
					foreach (DataColumn dataColumn in tableSchema.Columns)
					{
						if (dataColumn.AutoIncrement)
						{
							continue;
						}
						if (parameters.Count > 0)
						{
							stringBuilder.Append(",");
						}
						string parameterName = string.Format("@par{0}", parameters.Count);
						stringBuilder.Append(parameterName);
						DbParameter parameter = helper.GetParameter(parameterName, connection);
						parameter.DbType = SqlUti.GetDbType(dataColumn);
						if (parameter.DbType == DbType.String || parameter.DbType == DbType.AnsiString)
						{
							parameter.Size = dataColumn.MaxLength;
						}
						parameters[dataColumn.ColumnName] = parameter;
						dbCommand.Parameters.Add(parameter);
					}
					stringBuilder.Append(")");
					dbCommand.CommandText = stringBuilder.ToString();
					dbCommand.Prepare();
					foreach (Dictionary<string, object> row in list)
					{
						bool hasIdentity = false;
						foreach (DbParameter dbParameter in parameters.Values)
						{
							dbParameter.Value = DBNull.Value;
						}
						foreach (KeyValuePair<string, object> keyValuePair in row)
						{
							if (parameters.ContainsKey(keyValuePair.Key))
							{
								// Setting the identity key in a row marks it as supplied, so that
								// row keeps its own key and the counter does not advance.
								parameters[keyValuePair.Key].Value = keyValuePair.Value ?? DBNull.Value;
							}
							if (keyValuePair.Key != identityField)
							{
								continue;
							}
							hasIdentity = true;
						}
						// Rows without an identity key get consecutive ids starting at MAX+1.
						if (!hasIdentity && parameters.ContainsKey(identityField))
						{
							parameters[identityField].Value = num;
							num = num + 1;
						}
						SqlUti.ExecuteLogged(dbCommand);
					}
				}
				if (transaction != null)
				{
					transaction.Commit();
				}
			}
			finally
			{
				if (transaction != null)
				{
					transaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns "Id" when the schema has it; otherwise the first column, so the schema needs at
		/// least one column.
		/// </summary>
		public static string IdentityField(this DataTable schema)
		{
			if (schema.Columns.Contains("Id"))
			{
				return "Id";
			}
			return schema.Columns[0].ColumnName;
		}

		/// <summary>
		/// Prepares a BulkInsert for repeated single-row inserts. The command text and parameter
		/// prototypes are cached per table, provider and field list, so ["A","B"] and ["B","A"] are
		/// distinct entries. Returns null for an unregistered provider; the caller must dispose the
		/// result.
		/// </summary>
		public static SqlUti.BulkInsert BeginInsert(this DbConnection connection, string tableName, List<string> fields = null)
		{
			Type type = connection.GetType();
			// Field names join the key in list order.
			string cacheKey = string.Concat(tableName, "!", type.Name);
			if (fields != null)
			{
				foreach (string field in fields)
				{
					cacheKey = string.Concat(cacheKey, "!", field);
				}
			}
			if (!SqlUti.helpers.ContainsKey(type))
			{
				return null;
			}
			bool isNew = false;
			SqlUti.InsertTemplate insertTemplate;
			// The lock covers only the lookups and the final store; building happens outside it,
			// so two callers can both build, and the later store replaces an equivalent template.
			using (new Lock(SqlUti.insertTemplates))
			{
				insertTemplate = ReflectUti.GetOrDefault<string, SqlUti.InsertTemplate>(SqlUti.insertTemplates, cacheKey, null);
			}
			if (insertTemplate == null)
			{
				using (new Lock(SqlUti.insertTemplates))
				{
					insertTemplate = ReflectUti.GetOrDefault<string, SqlUti.InsertTemplate>(SqlUti.insertTemplates, cacheKey, null);
				}
			}
			if (insertTemplate == null)
			{
				isNew = true;
				SqlHelper sqlHelper = SqlUti.helpers[type];
				DataTable tableSchema = SqlUti.GetTableSchema(tableName, connection);
				StringBuilder stringBuilder = new StringBuilder();
				string identityField = SqlUti.IdentityField(tableSchema);
				insertTemplate = new SqlUti.InsertTemplate()
				{
					TableName = tableName,
					Schema = tableSchema,
					IdentityField = identityField,
					AutoIncrement = tableSchema.Columns[identityField].AutoIncrement
				};
				stringBuilder.Append(string.Concat("INSERT INTO ", tableName, " ("));
				bool first = true;
				foreach (DataColumn column in tableSchema.Columns)
				{
					// A field list limits the columns; auto-increment columns are always left out.
					if ((fields != null && !fields.Contains(column.ColumnName) || column.AutoIncrement))
					{
						continue;
					}
					if (!first)
					{
						stringBuilder.Append(",");
					}
					stringBuilder.Append(SqlUti.SurroundField(column.ColumnName, connection));
					first = false;
				}
				stringBuilder.Append(") VALUES (");
				insertTemplate.Parameters = new Dictionary<string, DbParameter>();
				foreach (DataColumn dataColumn in tableSchema.Columns)
				{
					if ((fields != null && !fields.Contains(dataColumn.ColumnName) || dataColumn.AutoIncrement))
					{
						continue;
					}
					if (insertTemplate.Parameters.Count > 0)
					{
						stringBuilder.Append(",");
					}
					string parameterName = string.Format("@par{0}", insertTemplate.Parameters.Count);
					stringBuilder.Append(parameterName);
					DbParameter parameter = sqlHelper.GetParameter(parameterName, connection);
					parameter.DbType = SqlUti.GetDbType(dataColumn);
					if (parameter.DbType == DbType.String || parameter.DbType == DbType.AnsiString)
					{
						parameter.Size = dataColumn.MaxLength;
					}
					insertTemplate.Parameters[dataColumn.ColumnName] = parameter;
				}
				stringBuilder.Append(")");
				// Auto-increment tables return the new key from the same batch through SELECT
				// SCOPE_IDENTITY.
				if (insertTemplate.AutoIncrement)
				{
					stringBuilder.Append("SELECT SCOPE_IDENTITY()");
				}
				insertTemplate.CommandText = stringBuilder.ToString();
			}
			// Only a freshly built template is stored.
			if (isNew)
			{
				using (new Lock(SqlUti.insertTemplates))
				{
					SqlUti.insertTemplates[cacheKey] = insertTemplate;
				}
			}
			SqlUti.BulkInsert bulkInsert = new SqlUti.BulkInsert()
			{
				Connection = connection,
				IdentityField = SqlUti.IdentityField(insertTemplate.Schema),
				AutoIncrement = insertTemplate.AutoIncrement,
				Command = connection.CreateCommand()
			};
			bulkInsert.Command.Transaction = Transaction.GetTransaction(connection);
			bulkInsert.NextId = int.MaxValue;
			bulkInsert.Parameters = new Dictionary<string, DbParameter>();
			foreach (KeyValuePair<string, DbParameter> keyValuePair in insertTemplate.Parameters)
			{
				// Each BulkInsert gets its own clones so values set on one never reach the cached
				// prototypes or another BulkInsert.
				bulkInsert.Parameters[keyValuePair.Key] = (DbParameter)((ICloneable)keyValuePair.Value).Clone();
			}
			// For non-auto-increment tables, keys start at MAX+1 read once here; a field list
			// passed for such a table must include the identity column, because Insert writes
			// Parameters[IdentityField].
			if (!bulkInsert.AutoIncrement)
			{
				string sql = string.Concat(new string[] { "SELECT MAX(", bulkInsert.IdentityField, ") FROM ", tableName });
				bulkInsert.NextId = SqlUti.GetScalarAsInt(sql, connection) + 1;
			}
			foreach (DbParameter dbParameter in bulkInsert.Parameters.Values)
			{
				bulkInsert.Command.Parameters.Add(dbParameter);
			}
			bulkInsert.Command.CommandText = insertTemplate.CommandText;
			bulkInsert.Command.Prepare();
			return bulkInsert;
		}

		/// <summary>
		/// Maps the column's CLR type through ToDbType.
		/// </summary>
		public static DbType GetDbType(this DataColumn dc)
		{
			return SqlUti.ToDbType(dc.DataType);
		}

		/// <summary>
		/// A type missing from the table makes the indexer return null, and the unboxing then
		/// throws NullReferenceException; there is no fallback as in ConvertToDbType.
		/// </summary>
		public static DbType ToDbType(this Type t)
		{
			if (SqlUti.dbTypesTable == null)
			{
				// filled before it is shared, so no other thread reads it half built
				Hashtable hashtable = new Hashtable();
				hashtable.Add(typeof(bool), DbType.Boolean);
				hashtable.Add(typeof(byte), DbType.Byte);
				hashtable.Add(typeof(short), DbType.Int16);
				hashtable.Add(typeof(int), DbType.Int32);
				hashtable.Add(typeof(long), DbType.Int64);
				hashtable.Add(typeof(float), DbType.Single);
				hashtable.Add(typeof(double), DbType.Double);
				hashtable.Add(typeof(decimal), DbType.Decimal);
				hashtable.Add(typeof(string), DbType.AnsiString);
				hashtable.Add(typeof(DateTime), DbType.DateTime);
				hashtable.Add(typeof(byte[]), DbType.Binary);
				hashtable.Add(typeof(Guid), DbType.Guid);
				hashtable.Add(typeof(TimeSpan), DbType.Time);
				hashtable.Add(typeof(DateTimeOffset), DbType.DateTimeOffset);
				SqlUti.dbTypesTable = hashtable;
			}
			// Strings map to AnsiString, which the insert builders use to decide when to set Size.
			return (DbType)SqlUti.dbTypesTable[t];
		}

		/// <summary>
		/// Throws KeyNotFoundException when no helper is registered for the connection type.
		/// </summary>
		public static IEnumerable<string> Tables(this DbConnection connection)
		{
			return SqlUti.helpers[connection.GetType()].Tables(connection);
		}

		/// <summary>
		/// Opens its own connection through ConnectSql and disposes it when done.
		/// </summary>
		public static void ShrinkAspNetState(string connectionString)
		{
			DbConnection dbConnection = SqlUti.ConnectSql(connectionString, int.MaxValue);
			try
			{
				SqlUti.ShrinkAspNetState(dbConnection);
				dbConnection.Close();
			}
			finally
			{
				if (dbConnection != null)
				{
					dbConnection.Dispose();
				}
			}
		}

		/// <summary>
		/// Runs the four steps in order, each with a 120-minute limit that ExecuteCommand converts
		/// to 7200 seconds.
		/// </summary>
		public static void ShrinkAspNetState(this DbConnection connection)
		{
			connection.ExecuteCommand("/* ASP.NET state cleanup, step 1 */", TimeSpan.FromMinutes(120));
			connection.ExecuteCommand("/* ASP.NET state cleanup, step 2 */", TimeSpan.FromMinutes(120));
			connection.ExecuteCommand("/* ASP.NET state cleanup, step 3 */", TimeSpan.FromMinutes(120));
			connection.ExecuteCommand("/* ASP.NET state cleanup, step 4 */", TimeSpan.FromMinutes(120));
		}

		/// <summary>
		/// Opens a connection through the callback and tracks it until it is disposed; a connection
		/// that is only closed stays tracked.
		/// </summary>
		public static DbConnection NewConnection(Func<DbConnection> OpenConnection)
		{
			DbConnection connection = OpenConnection();
			SqlUti.ConnectionInfo connectionInfo = new SqlUti.ConnectionInfo()
			{
				Opened = DateTime.UtcNow,
				StackTrace = Environment.StackTrace
			};
			SqlUti.openConnections[connection] = connectionInfo;
			SqlUti.CheckOpenConnections();
			// The handler removes the entry and runs the throttled check again.
			connection.Disposed += (sender, e) =>
			{
				SqlUti.ConnectionInfo removed;
				SqlUti.openConnections.TryRemove(connection, out removed);
				SqlUti.CheckOpenConnections();
			};
			return connection;
		}

		/// <summary>
		/// Runs one accumulated batch and empties the builder for the next one; an empty builder is
		/// skipped.
		/// </summary>
		private static void ExecuteBatch(StringBuilder batch, DbConnection connection, int timeout)
		{
			if (batch.Length == 0)
			{
				return;
			}
			using (DbCommand dbCommand = connection.CreateCommand())
			{
				dbCommand.CommandText = batch.ToString();
				dbCommand.Transaction = Transaction.GetTransaction(connection);
				// A timeout that counts as null under Defs.IsNull falls back to
				// DefaultCommandTimeout (45 seconds).
				dbCommand.CommandTimeout = (!Defs.IsNull(timeout) ? timeout : DefaultCommandTimeout);
				SqlUti.ExecuteLogged(dbCommand);
			}
			// Reached only when the batch succeeded; an exception propagates before the builder is
			// cleared.
			batch.Clear();
		}

		private static void AppendInsertField(string parameter, ref string fields, ref string values, string fieldName, DbConnection connection)
		{
			fields = string.Concat(fields, ",");
			values = string.Concat(values, ",");
			fields = string.Concat(fields, SqlUti.SurroundField(fieldName, connection));
			values = string.Concat(values, parameter);
		}

		/// <summary>
		/// Runs at most once a minute and reports only when more than one tracked connection
		/// exists.
		/// </summary>
		internal static void CheckOpenConnections()
		{
			if ((DateTime.Now - SqlUti.lastConnectionCheck).TotalMinutes < 1)
			{
				return;
			}
			SqlUti.lastConnectionCheck = DateTime.Now;
			// Lists connections open for over a minute, oldest first, keeping only stack lines
			// that contain " AS SqlConnection " or "Stack Trace: ".
			if (SqlUti.openConnections.Count > 1)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(string.Format("Database Monitor: {0} Connessioni presenti!", SqlUti.openConnections.Count));
				int num = 0;
				foreach (SqlUti.ConnectionInfo value in ReflectUti.Secure<SqlUti.ConnectionInfo>(SqlUti.openConnections.Values).Where(t => t.Opened < DateTime.UtcNow.AddMinutes(-1)).OrderBy(t => t.Opened))
				{
					stringBuilder.Append(string.Format("\r\n==== {0} Inizio = {1} ======\r\n", ++num, value.Opened));
					foreach (string str in StringUti.ToLines(value.StackTrace, false).Where(t => t.Contains(" AS SqlConnection ") || t.Contains("Stack Trace: ")))
					{
						stringBuilder.Append(string.Concat("   ", str, "\r\n"));
					}
				}
				Debug.File(stringBuilder.ToString());
			}
		}

		/// <summary>
		/// Arguments of OnGetDataAdapter: Connection and Command go in, and a handler sets
		/// DataAdapter as the result.
		/// </summary>
		public class GetDataAdapterArgs
		{
			public DbConnection Connection;

			public string Command;

			public DbDataAdapter DataAdapter;
		}

		/// <summary>
		/// SQL Server helper preregistered in helpers; the static methods above reach it through
		/// the connection type.
		/// </summary>
		private class SqlServerHelper : SqlHelper
		{
			public override Type type
			{
				get
				{
					return typeof(SqlConnection);
				}
			}

			/// <summary>
			/// Brackets non-empty names and returns null or empty names unchanged.
			/// </summary>
			public override string Enclose(string name)
			{
				if (!StringUti.IsNull(name))
				{
					return string.Concat("[", name, "]");
				}
				return name;
			}

			/// <summary>
			/// The connection must be a SqlConnection; the cast throws otherwise.
			/// </summary>
			public override DbDataAdapter GetAdapter(string command, DbConnection connection)
			{
				return new SqlDataAdapter(command, (SqlConnection)connection);
			}

			/// <summary>
			/// Types the parameter through GetSqlParameter using the column's table name; a null
			/// value becomes DBNull.
			/// </summary>
			public override DbParameter GetParameter(DataColumn column, object value, DbConnection connection)
			{
				SqlParameter sqlParameter = SqlUti.GetSqlParameter(column.Table.TableName, column, connection);
				if (column.MaxLength > 0)
				{
					sqlParameter.Size = column.MaxLength;
				}
				sqlParameter.Value = value ?? DBNull.Value;
				return sqlParameter;
			}

			/// <summary>
			/// Untyped parameter set to DBNull; the bulk insert code sets DbType and Size
			/// afterwards.
			/// </summary>
			public override DbParameter GetParameter(string name, DbConnection connection)
			{
				return new SqlParameter(name, DBNull.Value);
			}

			/// <summary>
			/// Same quoted format with milliseconds as the obsolete DateTime ToSql.
			/// </summary>
			public override string ToSql(DateTime value, DbConnection connection)
			{
				return string.Concat("'", value.ToString("yyyy-MM-dd HH:mm:ss.fff"), "'");
			}

			/// <summary>
			/// Lazy list of object names from sysobjects, excluding the listed XTYPE codes, in name
			/// order; the loop checks Eof before the first Read, so the reader starts on the first
			/// row.
			/// </summary>
			public override IEnumerable<string> Tables(DbConnection connection)
			{
				using (RecordInterface recordInterface = new RecordInterface("SELECT DISTINCT NAME FROM SYSOBJECTS WITH (NOLOCK) WHERE XTYPE NOT IN ('S','IT') ORDER BY NAME", connection, false))
				{
					while (!recordInterface.Eof)
					{
						yield return recordInterface.GetString(0);
						recordInterface.Read();
					}
				}
			}
		}

		/// <summary>
		/// Cached per key; its Parameters are prototypes that are only cloned, never attached to a
		/// command.
		/// </summary>
		private class InsertTemplate
		{
			internal string TableName;

			internal DataTable Schema;

			internal string CommandText;

			internal string IdentityField;

			internal bool AutoIncrement;

			internal Dictionary<string, DbParameter> Parameters;
		}

		/// <summary>
		/// Owns the prepared command; Dispose disposes the command and clears Parameters and
		/// Members.
		/// </summary>
		public class BulkInsert : IDisposable
		{
			internal DbConnection Connection;

			internal DbCommand Command;

			internal string IdentityField;

			internal Dictionary<string, DbParameter> Parameters;

			internal int NextId;

			internal Dictionary<string, MemberInfo> Members;

			internal bool AutoIncrement;

			/// <summary>
			/// Members is null until Insert(object) has run, hence the check.
			/// </summary>
			public void Dispose()
			{
				this.Command.Dispose();
				this.Parameters.Clear();
				Dictionary<string, MemberInfo> strs = this.Members;
				if (strs == null)
				{
					return;
				}
				strs.Clear();
			}

			/// <summary>
			/// Resets every parameter to DBNull and sets those named by data; keys that are not
			/// columns are ignored.
			/// </summary>
			public int Insert(Dictionary<string, object> data)
			{
				foreach (DbParameter dbParameter in this.Parameters.Values)
				{
					dbParameter.Value = DBNull.Value;
				}
				foreach (KeyValuePair<string, object> datum in data)
				{
					if (!this.Parameters.ContainsKey(datum.Key))
					{
						continue;
					}
					this.Parameters[datum.Key].Value = datum.Value ?? DBNull.Value;
				}
				if (this.AutoIncrement)
				{
					return SqlUti.GetValueAsInt(this.Command.ExecuteScalar(), 0);
				}
				// Any identity value in data is overwritten by the counter: with NextId 42 the row
				// gets 42, the call returns 42 and NextId becomes 43.
				this.Parameters[this.IdentityField].Value = this.NextId;
				SqlUti.ExecuteLogged(this.Command);
				int num = this.NextId;
				this.NextId = num + 1;
				return num;
			}

			/// <summary>
			/// Inserts an object by reading members that match parameter names; null gives
			/// Defs.Null.
			/// </summary>
			public int Insert(object o)
			{
				if (o == null)
				{
					return (int)Defs.Null;
				}
				// The member map is built from the first object's type and reused, so later
				// objects need compatible members. Parameters are not reset here, so those with no
				// member keep their earlier values.
				if (this.Members == null)
				{
					this.Members = new Dictionary<string, MemberInfo>();
					Type type = o.GetType();
					foreach (string key in this.Parameters.Keys)
					{
						MemberInfo memberInfo = ReflectUti.FindField(type, key, MemberFlags);
						if (memberInfo == null)
						{
							continue;
						}
						this.Members[key] = memberInfo;
					}
				}
				// A null member value becomes DBNull.
				foreach (KeyValuePair<string, DbParameter> keyValuePair in this.Parameters)
				{
					if (!this.Members.ContainsKey(keyValuePair.Key))
					{
						continue;
					}
					this.Parameters[keyValuePair.Key].Value = ReflectUti.GetValue(this.Members[keyValuePair.Key], o) ?? DBNull.Value;
				}
				if (!this.AutoIncrement)
				{
					this.Parameters[this.IdentityField].Value = this.NextId;
					this.NextId++;
				}
				if (!this.AutoIncrement)
				{
					SqlUti.ExecuteLogged(this.Command);
					// Returns the key just used, which is one less than the advanced counter.
					return this.NextId - 1;
				}
				return SqlUti.GetValueAsInt(this.Command.ExecuteScalar(), 0);
			}
		}

		/// <summary>
		/// Wraps SQL expression text so Update writes it into the SET clause instead of passing it
		/// as a parameter.
		/// </summary>
		internal class SqlText
		{
			private readonly string text;

			public string value
			{
				get
				{
					return this.text;
				}
			}

			public SqlText(string text)
			{
				this.text = text;
			}
		}

		/// <summary>
		/// Signature of OnGetDataAdapter handlers.
		/// </summary>
		public delegate void GetDataAdapterEvent(object sender, SqlUti.GetDataAdapterArgs e);

		/// <summary>
		/// A value type, so openConnections holds copies of these entries.
		/// </summary>
		private struct ConnectionInfo
		{
			internal DateTime Opened;

			internal string StackTrace;
		}
	}
}
