/*
 * Database tests that run SqlUti, the connection extensions and Transaction against a
 * MySqlConnection whose connection string comes from the TELTAZO_TEST_DB environment variable.
 * Each test opens its own connection through Open, which drops and recreates a table named for
 * that test, so no test sees another's rows. The tests cover GO-separated scripts, scalar readers
 * and their defaults, schema and paging queries, bulk inserts that assign keys themselves, and the
 * commit or rollback rules of nested Transaction objects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

namespace TeltaZo.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// A static constructor runs before the first instance is made, so the helper is registered
        /// with SqlUti before any test method runs.
        /// </summary>
        static DatabaseTests()
        {
            SqlUti.AddHelper(new Stubs.MySqlHelper());
        }

        // Opens a connection and (re)creates the test's own table.
        static DbConnection Open(string table, string columns)
        {
            var connection = new MySqlConnection(Environment.GetEnvironmentVariable("TELTAZO_TEST_DB"));
            connection.Open();
            // The script holds two batches split by a GO line; dropping first makes each run start
            // from an empty table, whatever an earlier run left behind.
            SqlUti.ExecuteCommands("DROP TABLE IF EXISTS [" + table + "]\nGO\nCREATE TABLE [" + table + "] (" + columns + ")", connection);
            return connection;
        }

        /// <summary>
        /// The default condition 1=1 counts every row.
        /// </summary>
        static int Count(DbConnection connection, string table, string where = "1=1")
        {
            return SqlUti.GetScalarAsInt("SELECT COUNT(*) FROM [" + table + "] WHERE " + where, connection);
        }

        /// <summary>
        /// Only Name and Qty are mapped, so inserts of Item leave the key column to the insert
        /// code.
        /// </summary>
        public class Item
        {
            [Name("Name")] public string Name;
            [Name("Qty")] public int Qty;
        }

        [Fact]
        public void CommandsScriptsAndDelete()
        {
            using (var connection = Open("J9", "[Id] INT NOT NULL PRIMARY KEY, [Name] VARCHAR(20)"))
            {
                // The test expects a lowercase go padded with spaces to split batches like GO, and
                // a trailing GO to add nothing: all three rows are there afterwards.
                SqlUti.ExecuteCommands("INSERT INTO [J9] VALUES (1, 'a')\n  go  \nINSERT INTO [J9] VALUES (2, 'b'), (3, 'c')\nGO", connection);
                connection.ExecuteCommand("UPDATE [J9] SET [Name] = 'z' WHERE [Id] = 3");
                Assert.Equal(3, Count(connection, "J9"));
                // A number deletes by the key (Id 1), a string is used as the WHERE condition
                // (Name 'z', row 3), leaving only Id 2 with 'b'.
                connection.Delete("J9", 1);
                connection.Delete("J9", "[Name] = 'z'");
                Assert.Equal("b", SqlUti.GetScalarAsString("SELECT [Name] FROM [J9]", connection));
                Assert.Equal(1, Count(connection, "J9"));
                // The second batch repeats key 4 and fails; with the third argument true the test
                // expects the first batch undone too, so no row 4 remains and no transaction stays
                // registered.
                Assert.ThrowsAny<Exception>(() => SqlUti.ExecuteCommands("INSERT INTO [J9] VALUES (4, 'd')\nGO\nINSERT INTO [J9] VALUES (4, 'e')", connection, true));
                Assert.Equal(0, Count(connection, "J9", "[Id] = 4"));
                Assert.Null(Transaction.GetTransaction(connection));
            }
        }

        [Fact]
        public void ScalarsAndCodes()
        {
            using (var connection = Open("J10", "[Id] INT NOT NULL PRIMARY KEY, [Code] VARCHAR(20), [Amount] DECIMAL(10,2), [Ratio] DOUBLE, [Flag] BOOLEAN, [Created] DATETIME"))
            {
                connection.ExecuteCommand("INSERT INTO [J10] VALUES (7, '111-111', 12.50, 0.25, 1, '2024-05-06 07:08:09')");
                Assert.Equal(7, SqlUti.GetScalar("SELECT [Id] FROM [J10]", connection));
                Assert.Equal(7, SqlUti.GetScalarAsInt("SELECT [Id] FROM [J10]", connection));
                // The overload with a default gives -1 when the query returns no row.
                Assert.Equal(-1, SqlUti.GetScalarAsInt("SELECT [Id] FROM [J10] WHERE [Id] = 0", -1, connection));
                Assert.Equal("111-111", SqlUti.GetScalarAsString("SELECT [Code] FROM [J10]", connection));
                Assert.True(SqlUti.GetScalarAsBool("SELECT [Flag] FROM [J10]", connection));
                Assert.Equal(12.5m, SqlUti.GetScalarAsDecimal("SELECT [Amount] FROM [J10]", connection));
                Assert.Equal(0.25, SqlUti.GetScalarAsDouble("SELECT [Ratio] FROM [J10]", connection));
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), SqlUti.GetScalarAsDateTime("SELECT [Created] FROM [J10]", connection));

                // Expected: three digits from 1 to 9, a dash, three more, seven characters in all;
                // the check below also requires that the code is not yet in the column.
                string numeric = SqlUti.GenNumericCode("J10", "Code", 7, connection);
                Assert.Matches("^[1-9]{3}-[1-9]{3}$", numeric);
                // Length 9 with prefix P yields 8 characters, matching StringUti.GenCode with
                // block size 3: P, three characters, a dash at the fourth step, three more, then
                // at length 8 the next step would be a dash ending the code, so it stops.
                string code = SqlUti.GenCode("J10", "Code", "P", 9, connection);
                Assert.Matches("^P[A-Z0-9]{3}-[A-Z0-9]{3}$", code);
                string validation = WebUti.GenValidationCode("J10", "Code", connection);
                Assert.Matches("^[A-Z]{8}$", validation);
                // The stored '111-111' must not come back: every generated code must be absent
                // from the table.
                foreach (string c in new[] { numeric, code, validation })
                    Assert.Equal(0, Count(connection, "J10", "[Code] = '" + c + "'"));
            }
        }

        [Fact]
        public void ValuesThatDoNotParseGiveTheDefault()
        {
            // Text that does not parse gives the supplied default; "12" parses and wins over it.
            Assert.Equal(5, SqlUti.GetValueAsInt("x", 5));
            Assert.Equal(5L, SqlUti.GetValueAsLong("x", 5L));
            Assert.Equal(5m, SqlUti.GetValueAsDecimal(System.Globalization.CultureInfo.InvariantCulture, "x", 5m));
            Assert.Equal(5.0, SqlUti.GetValueAsReal("x", 5.0));
            Assert.Equal(12, SqlUti.GetValueAsInt("12", 5));
        }

        [Fact]
        public void TablesSchemaAndPaging()
        {
            // Id is AUTO_INCREMENT and Active defaults to 1, which the schema checks below read
            // back.
            using (var connection = Open("J11", "[Id] INT NOT NULL AUTO_INCREMENT PRIMARY KEY, [Name] VARCHAR(20), [Active] BOOLEAN NOT NULL DEFAULT 1"))
            {
                connection.ExecuteCommand("INSERT INTO [J11] ([Name]) VALUES ('a'), ('b'), ('c'), ('d')");
                var table = SqlUti.GetTable("SELECT * FROM [J11] ORDER BY [Id]", connection);
                Assert.Equal(new[] { "a", "b", "c", "d" }, table.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]));
                var schema = SqlUti.GetTableSchema("J11", connection);
                // IdentityField names the auto-increment column, here Id.
                Assert.Equal("Id", schema.IdentityField());
                Assert.True(schema.Columns["Id"].AutoIncrement);
                // Default values only show up after SetColumns; the BOOLEAN default 1 is expected
                // back as true.
                SqlUti.SetColumns("J11", schema.Columns, connection);
                Assert.Equal(true, schema.Columns["Active"].DefaultValue);
                // With no table name the schema comes from the query, so only the selected columns
                // appear, in SELECT order.
                Assert.Equal(new[] { "Id", "Name" }, SqlUti.GetTableSchema(null, "SELECT [Id], [Name] FROM [J11]", connection).Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
                // With 'a' filtered out the ordered rows are b, c, d; the expected c, d means the
                // page skips one row and takes two.
                var page = SqlUti.GetTable(SqlUti.GetPagingSql2("J11", "[Id]", 2, 2, "[Name] <> 'a'"), connection);
                Assert.Equal(new[] { "c", "d" }, page.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["Name"]));
            }
        }

        [Fact]
        public void BulkInsertsWithoutIdentity()
        {
            using (var connection = Open("J12", "[Id] INT NOT NULL PRIMARY KEY, [Name] VARCHAR(20), [Qty] INT"))
            {
                // The table has no identity column, so the test expects each Insert to give the
                // key it chose itself: 1, then 2.
                using (var bulk = connection.BeginInsert("J12"))
                {
                    Assert.Equal(1, bulk.Insert(new Dictionary<string, object> { { "Name", "a" }, { "Qty", 1 } }));
                    Assert.Equal(2, bulk.Insert(new Item { Name = "b", Qty = 2 }));
                }
                // With the column list Id, Name, Qty 9 is not written; the row reads back as "3c"
                // because a DBNull turns into an empty string.
                using (var bulk = connection.BeginInsert("J12", new List<string> { "Id", "Name" }))
                    Assert.Equal(3, bulk.Insert(new Dictionary<string, object> { { "Name", "c" }, { "Qty", 9 } }));
                // The list inserts continue the same numbering, 4 and 5, then 6.
                connection.Insert("J12", new List<Item> { new Item { Name = "d", Qty = 4 }, new Item { Name = "e", Qty = 5 } });
                connection.Insert("J12", new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Name", "f" }, { "Qty", 6 } } });
                var rows = SqlUti.GetTable("SELECT * FROM [J12] ORDER BY [Id]", connection).Rows.Cast<System.Data.DataRow>();
                Assert.Equal(new[] { "1a1", "2b2", "3c", "4d4", "5e5", "6f6" }, rows.Select(r => "" + r["Id"] + r["Name"] + r["Qty"]));
            }
            // The key column here is Num, which Item does not map either, so the two items get Num
            // 1 and 2.
            using (var connection = Open("J12b", "[Num] INT NOT NULL PRIMARY KEY, [Name] VARCHAR(20), [Small] TINYINT UNSIGNED, [At] TIME"))
            {
                connection.Insert("J12b", new List<Item> { new Item { Name = "a" }, new Item { Name = "b" } });
                // Both rows ask for Num 5; the second hits the key and throws, and the check below
                // expects neither row kept.
                Assert.ThrowsAny<Exception>(() => connection.Insert("J12b", new List<Dictionary<string, object>> { new Dictionary<string, object> { { "Num", 5 } }, new Dictionary<string, object> { { "Num", 5 } } }));
                Assert.Equal("1a2b", string.Concat(SqlUti.GetTable("SELECT * FROM [J12b] ORDER BY [Num]", connection).Rows.Cast<System.Data.DataRow>().Select(r => "" + r["Num"] + r["Name"])));
            }
        }

        [Fact]
        public void TransactionCommitsOrRollsBack()
        {
            using (var connection = Open("J13", "[Id] INT NOT NULL PRIMARY KEY, [Name] VARCHAR(20)"))
            {
                // Both the nested and the outer object call Commit, so the root commits and rows 1
                // and 2 stay.
                using (var transaction = new Transaction(connection))
                {
                    connection.ExecuteCommand("INSERT INTO [J13] VALUES (1, 'kept')");
                    using (var nested = new Transaction(connection))
                    {
                        connection.ExecuteCommand("INSERT INTO [J13] VALUES (2, 'nested')");
                        nested.Commit();
                    }
                    transaction.Commit();
                }
                // No Commit here: row 3 is visible inside (3 rows) but is rolled back on Dispose
                // (back to 2).
                using (new Transaction(connection))
                {
                    connection.ExecuteCommand("INSERT INTO [J13] VALUES (3, 'lost')");
                    Assert.Equal(3, Count(connection, "J13"));
                }
                Assert.Equal(2, Count(connection, "J13"));
                Assert.Null(Transaction.GetTransaction(connection));
                using (var transaction = new Transaction(connection))
                {
                    connection.ExecuteCommand("INSERT INTO [J13] VALUES (7, 'outer')");
                    // The inner object is disposed without Commit, which marks the root as
                    // cancelled, so the outer Commit saves neither row 7 nor row 8.
                    using (new Transaction(connection))
                        connection.ExecuteCommand("INSERT INTO [J13] VALUES (8, 'inner')");
                    transaction.Commit();
                }
                Assert.Equal(0, Count(connection, "J13", "[Id] IN (7, 8)"));
                // A second connection with its own root transaction; closing it before Dispose
                // makes the commit fail, and since Commit was called and nothing cancelled it,
                // Dispose rethrows.
                using (var lost = new MySqlConnection(Environment.GetEnvironmentVariable("TELTAZO_TEST_DB")))
                {
                    lost.Open();
                    Assert.ThrowsAny<Exception>(() =>
                    {
                        using (var transaction = new Transaction(lost))
                        {
                            lost.ExecuteCommand("INSERT INTO [J13] VALUES (9, 'unsaved')");
                            lost.Close();
                            transaction.Commit();
                        }
                    });
                }
                Assert.Equal(0, Count(connection, "J13", "[Id] = 9"));
            }
        }
    }
}
