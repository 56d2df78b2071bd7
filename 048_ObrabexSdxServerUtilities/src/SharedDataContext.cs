namespace Obrabex.Sdx.Server.Utilities
{
	using System.Data;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data.SqlClient;
	using System.Transactions;
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A DataContext subclass that doesn't close the connection after each query
	/// and that guarantees each transaction gets only one connection.
	/// </summary>
	public class SharedDataContext : DataContext
	{
		/// <summary>
		/// Construct a new, 'shared-friendly' data context instance for the specified connection and mapping
		/// </summary>
		/// <param name="connection">The connection string. Named connection strings are not allowed.</param>
		/// <param name="mappingSource">Linq to Sql mapping source for this connection</param>
		public SharedDataContext(string connection, MappingSource mappingSource)
			: base(SharedConnection.CreateSharedConnection(connection), mappingSource)
		{
		}

		/// <summary>
		/// Construct a new, 'shared-friendly' data context instance for the specified connection and mapping
		/// </summary>
		/// <param name="connection">A connection that may be shared.</param>
		/// <param name="mappingSource">Linq to Sql mapping source for this connection</param>
		public SharedDataContext(IDbConnection connection, MappingSource mappingSource)
			: base(connection, mappingSource)
		{
		}

		/// <summary>
		/// Attach the connection currently in use by dt to this transaction
		/// </summary>
		/// <param name="dt">Existing data context with established connection</param>
		/// <returns>A <see cref="SharedConnectionScope"/> instance that can be used in a using statement</returns>
		public static SharedConnectionScope UseExistingConnection(DataContext dt)
		{
			return new SharedConnectionScope(dt);
		}

		internal sealed class SharedConnection : IDisposable
		{
			private IDbConnection _connection;
			/// <summary>
			/// When false, Dispose only drops the reference and the connection is left to whoever
			/// created it.
			/// </summary>
			private bool _owns;

			/// <summary>
			/// Each thread has its own list, so a lookup only finds connections registered on the
			/// same thread; ensureList creates it on first use.
			/// </summary>
			[ThreadStatic]
			private static Dictionary<string, WeakReference> connectionList;

			private SharedConnection(string connectionString)
				: this(CreateConnection(connectionString), true)
			{
			}

			private SharedConnection(IDbConnection connection, bool owns)
			{
				_connection = connection;
				_owns = owns;
				if (_connection.State != ConnectionState.Open)
					_connection.Open();
			}

			private static IDbConnection CreateConnection(string connectionString)
			{
				return new SqlConnection(connectionString);
			}

			public void Dispose()
			{
				if (_connection != null)
				{
					if (_owns)
					{
						try
						{
							_connection.Dispose();
						}
						catch { }
					}
					_connection = null;
				}
				GC.SuppressFinalize(this);
			}

			~SharedConnection()
			{
				Dispose();
			}

			public static IDbConnection CreateSharedConnection(string connectionString)
			{
				Transaction trans = System.Transactions.Transaction.Current;

				// Outside an ambient transaction every call gets a new, unopened connection that
				// is not tracked here.
				if (trans == null)
					return CreateConnection(connectionString);

				ensureList();

				WeakReference weakConn;
				// The key pairs the transaction's local identifier with the connection string, so
				// one transaction gets one connection per distinct string, and the same string in
				// two transactions yields two connections.
				string idstr = trans.TransactionInformation.LocalIdentifier + "|" + connectionString;
				SharedConnection obj = null;
				if (connectionList.TryGetValue(idstr, out weakConn) && weakConn.IsAlive)
					obj = (SharedConnection)weakConn.Target;
				if (obj == null)
				{
					obj = new SharedConnection(connectionString);
					connectionList.Add(idstr, new WeakReference(obj));
					// The handler holds obj, so the transaction keeps it reachable until
					// completion, when an owned connection is disposed and its weak entry can then
					// die.
					trans.TransactionCompleted += obj.OnTransactionCompleted;
					return obj._connection;
				}
				else
					return obj._connection;
			}

			private static void ensureList()
			{
				if (connectionList == null)
					connectionList = new Dictionary<string, WeakReference>();

				// Clean up all of the items in the list with dead weak references
				List<string> deadItems = new List<string>();
				foreach (var kv in connectionList)
				{
					if (!kv.Value.IsAlive)
						deadItems.Add(kv.Key);
				}
				foreach (var key in deadItems)
				{
					connectionList.Remove(key);
				}
			}

			private void OnTransactionCompleted(object sender, TransactionEventArgs e)
			{
				this.Dispose();
			}

			internal static SharedConnection UseSharedConnection(IDbConnection connection)
			{
				Transaction trans = System.Transactions.Transaction.Current;

				if (trans == null)
					return null;

				ensureList();

				WeakReference weakConn;
				string idstr = trans.TransactionInformation.LocalIdentifier + "|" + connection.ConnectionString;

				if (connectionList.TryGetValue(idstr, out weakConn) && weakConn.IsAlive)
					return null; // Transaction already has a connection built

				if (weakConn != null && weakConn.Target != null)
					return null; // Transaction already has something

				// The caller's connection is registered without ownership, so completing the
				// transaction never disposes it.
				var obj = new SharedConnection(connection,false);
				connectionList.Add(idstr, new WeakReference(obj));
				trans.TransactionCompleted += obj.OnTransactionCompleted;
				return obj;
			}

		}
	}

}
