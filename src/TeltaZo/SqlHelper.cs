/*
 * Tracks one database transaction per connection in a static map, so that Transaction objects
 * created on the same connection share the DbTransaction begun by the first one (the root), while
 * later ones only link to that root. Dispose on any of them tells the root whether that object was
 * committed. The root commits its DbTransaction on its own Dispose only if it called Commit and no
 * object disposed before it skipped Commit; otherwise the DbTransaction is disposed without a
 * commit. GetTransaction gives other code the DbTransaction in progress on a connection. SqlHelper
 * declares the per-provider operations (parameters, adapters, name quoting, date literals, table
 * listing) that a concrete helper supplies.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Security;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TeltaZo
{
    public class Transaction : IDisposable
    {
        /// <summary>
        /// Keyed by connection and shared by every thread, so each read or write of it happens
        /// inside lock (transactions).
        /// </summary>
        static Dictionary<DbConnection, Transaction> transactions = new Dictionary<DbConnection, Transaction>();
        DbConnection connection = null;
        bool commit = false;
        bool nested = false;
        bool globalLock = false;
        bool root = false;
        Transaction rootTransaction = null;
        DbTransaction _transaction = null;

        public Transaction(DbConnection connection, bool useGlobalLock = false)
        {
            this.connection = connection;
            commit = false;

            lock (transactions)
            {
                // Only the first Transaction on a connection begins a DbTransaction and registers
                // itself; any later one, until the root is disposed, just keeps a link to the
                // root.
                if (!transactions.ContainsKey(connection))
                {
                    root = true;

                    _transaction = connection.BeginTransaction();
                    transactions[connection] = this;
                    rootTransaction = this;
                    return;
                }
                else
                {
                    rootTransaction = transactions[connection];
                }
            }
        }
        public void Dispose()
        {
            // Sticky flag: once any object on the connection (the root included) is disposed
            // without Commit, the root's commit is cancelled for good.
            rootTransaction.nested = rootTransaction.nested || !commit;

            if (root)
            {
                lock (transactions)
                {
                    try
                    {
                        // The entry goes first, so a Transaction created after this one starts a
                        // new root even if the commit below throws.
                        transactions.Remove(connection);

                        if (_transaction != null)
                        {
                            if (commit && !nested)
                                _transaction.Commit();

                            _transaction.Dispose();
                        }
                    }
                    catch
                    {
                        // A failing commit is rethrown after disposing; a failure while only
                        // rolling back is swallowed.
                        if (commit && !nested)
                        {
                            _transaction.Dispose();
                            throw;
                        }
                    }

                    _transaction = null;
                }
            }

            if (globalLock)
                globalLock = false;
        }

        public static DbTransaction GetTransaction(DbConnection connection)
        {
            lock (transactions)
            {
                Transaction t = transactions.GetOrDefault(connection, null);

                if (t == null)
                    return null;
                else
                    return t._transaction;
            }
        }

        public void Commit()
        {
            commit = true;
        }
    }

    public abstract class SqlHelper
    {
        public abstract Type type { get; }

        public abstract DbParameter GetParameter(DataColumn Column, object Value, DbConnection connection);
        public abstract DbParameter GetParameter(string name, DbConnection connection);
        public abstract DbDataAdapter GetAdapter(string command, DbConnection connection);
        public abstract string Enclose(string name);
        public abstract string ToSql(DateTime dateTime, DbConnection connection);
        public abstract IEnumerable<string> Tables(DbConnection connection);
    }
}
