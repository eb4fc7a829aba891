/*
 * Stand-in (not part of the library) for SQL Server's helper (SqlUti.SqlServerHelper): the SqlHelper
 * that a caller of the library registers with SqlUti.AddHelper for MySqlConnector's MySqlConnection,
 * so that the SQL jobs run on MariaDB (sql_mode=MSSQL) where SQL Server can't run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace TeltaZo.Stubs
{
    public class MySqlHelper : SqlHelper
    {
        public override Type type { get { return typeof(MySqlConnection); } }

        public override DbParameter GetParameter(DataColumn column, object value, DbConnection connection)
        {
            return new MySqlParameter("@" + column.ColumnName, value ?? DBNull.Value);
        }

        public override DbParameter GetParameter(string name, DbConnection connection)
        {
            return new MySqlParameter(name, DBNull.Value);
        }

        public override DbDataAdapter GetAdapter(string command, DbConnection connection)
        {
            return new MySqlDataAdapter(command, (MySqlConnection)connection);
        }

        public override string Enclose(string name)
        {
            return StringUti.IsNull(name) ? name : "[" + name + "]";
        }

        public override string ToSql(DateTime dateTime, DbConnection connection)
        {
            return "'" + dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
        }

        public override IEnumerable<string> Tables(DbConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE() ORDER BY TABLE_NAME";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        yield return reader.GetString(0);
                }
            }
        }
    }
}
