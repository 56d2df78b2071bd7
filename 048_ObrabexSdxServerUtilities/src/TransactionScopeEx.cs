namespace Obrabex.Sdx.Server.Utilities
{
	using System;
	using System.Transactions;
	using System.Xml.Serialization;
	using System.Data.Linq;
	using IsolationLevel = System.Transactions.IsolationLevel;
	using Obrabex.Sdx.Server.Utilities.Config;

	/// <summary>Wraps <see cref="System.Transactions.TransactionScope"/> functionality with better isolation level semantics</summary>
	public class TransactionScopeEx : IDisposable
	{
		/// <summary>
		/// Loaded once when the type is first used; when no section is found, a new section's
		/// settings are used instead.
		/// </summary>
		private static IsolationConfig _config
			= (IsolationConfigSection.DefaultSectionOrNull ?? new IsolationConfigSection()).Config;
		private static object _configLock = new object();

		/// <summary>
		/// _completed records that Complete was called; _inTransaction records that the scope has
		/// not yet been ended.
		/// </summary>
		private bool _inTransaction, _completed;
		private TransactionScope _scope;

		/// <summary>Isolation level of the underlying transaction</summary>
		[XmlIgnore]
		public TransactionIsolation Isolation { get; private set; }

		/// <summary>Overridable set of mappings from <see cref="TransactionIsolation"/> to <see cref="IsolationLevel"/>, as well as overall timeout and default behavior if the user doesn't specify previously</summary>
		public static IsolationConfig Configuration
		{
			// Hands out a copy, so callers cannot change the shared settings by mutating what they
			// receive.
			get { lock (_configLock) return _config.Clone(); }
			set
			{
				 // Stores a copy, so later changes to the caller's object have no effect; a null
				 // value throws here.
				 _config = value.Clone();
			}
		}

		/// <summary>Creates a new transaction - equivalent to specifying <see cref="System.Transactions.TransactionScopeOption.Required"/>, auto isolation</summary>
		public TransactionScopeEx()
			: this(TransactionScopeOption.Required, TransactionIsolation.Default)
		{
		}

		/// <summary>Creates a transaction with auto isolation</summary>
		/// <param name="option">Semantics of the transaction.  <see cref="System.Transactions.TransactionScopeOption.Required"/> will re-use an existing transaction if one is available or it will create a new transaction.  <see cref="System.Transactions.TransactionScopeOption.RequiresNew"/> will always create a new transaction (not inherting the existing <see cref="TransactionIsolation"/> setting).  <see cref="System.Transactions.TransactionScopeOption.Suppress"/> will forcibly exclude this transaction from any existing transactions and not create a new transaction.  Only use this setting in very dire circumstances.</param>
		public TransactionScopeEx(TransactionScopeOption option)
			: this(option, TransactionIsolation.Default)
		{
		}

		/// <summary>Creates a transaction</summary>
		/// <param name="option">Semantics of the transaction.  <see cref="System.Transactions.TransactionScopeOption.Required"/> will re-use an existing transaction if one is available or it will create a new transaction.  <see cref="System.Transactions.TransactionScopeOption.RequiresNew"/> will always create a new transaction (not inherting the existing <see cref="TransactionIsolation"/> setting).  <see cref="System.Transactions.TransactionScopeOption.Suppress"/> will forcibly exclude this transaction from any existing transactions and not create a new transaction.  Only use this setting in very dire circumstances.</param>
		/// <param name="isolation">Isolation level of the transaction.  If Required mode is used and a prior transaction already exists with a higher isolation level, that level will be used.  If <see cref="TransactionIsolation.Default"/> is specified and there is no existing transaction to use, an implementation-dependent option will be used.  If <see cref="TransactionIsolation.Default"/> is specified and Required mode is specified and a previous transaction already exists, then the previous transaction will be used.</param>
		public TransactionScopeEx(TransactionScopeOption option, TransactionIsolation isolation)
			: this(option, isolation, null)
		{
		}

		/// <summary>Creates a transaction</summary>
		/// <param name="option">Semantics of the transaction.  <see cref="System.Transactions.TransactionScopeOption.Required"/> will re-use an existing transaction if one is available or it will create a new transaction.  <see cref="System.Transactions.TransactionScopeOption.RequiresNew"/> will always create a new transaction (not inherting the existing <see cref="TransactionIsolation"/> setting).  <see cref="System.Transactions.TransactionScopeOption.Suppress"/> will forcibly exclude this transaction from any existing transactions and not create a new transaction.  Only use this setting in very dire circumstances.</param>
		/// <param name="isolation">Isolation level of the transaction.  If Required mode is used and a prior transaction already exists with a higher isolation level, that level will be used.  If <see cref="TransactionIsolation.Default"/> is specified and there is no existing transaction to use, an implementation-dependent option will be used.  If <see cref="TransactionIsolation.Default"/> is specified and Required mode is specified and a previous transaction already exists, then the previous transaction will be used.</param>
		/// <param name="dtcTimeoutOverride">If set, overrides the DTC timeout specified in <see cref="IsolationConfig"/>.  Only use in exceptional circumstances.</param>
		public TransactionScopeEx(TransactionScopeOption option, TransactionIsolation isolation, TimeSpan? dtcTimeoutOverride)
		{
			// One snapshot serves the timeout here; Translate takes its own snapshot for the
			// isolation mapping.
			var cfg = Configuration;
			Isolation = isolation;
			var txOptions = new TransactionOptions
				{
					Timeout = cfg.Timeout,
				};

			// The override replaces the configured timeout entirely rather than combining with it.
			if (dtcTimeoutOverride.HasValue)
			{
				txOptions.Timeout = dtcTimeoutOverride.Value;
			}

			// Throws ArgumentOutOfRangeException when both the request and the configured default
			// are Default; this happens before any scope exists, so nothing needs undoing.
			txOptions.IsolationLevel = Translate(isolation);

			// Only under Required with an ambient transaction: the ambient level replaces the
			// translated one when it is stronger (a lower enum value). RequiresNew and Suppress keep the
			// translated level.
			if (Transaction.Current != null && option == TransactionScopeOption.Required
				&& Transaction.Current.IsolationLevel < txOptions.IsolationLevel)
			{
				txOptions.IsolationLevel = Transaction.Current.IsolationLevel;
			}

			// The scope sets Transaction.Current for this thread until disposed, so it must be
			// disposed on the same thread that created it.
			_scope = new TransactionScope(option, txOptions);
			_inTransaction = true;
		}

		~TransactionScopeEx()
		{
		}

		/// <summary>
		/// Runs at most once per instance; a Dispose after Complete finds _inTransaction false and
		/// returns.
		/// </summary>
		private void end(bool success)
		{
			if (!_inTransaction) return;

			try
			{
				if (success)
				{
					// This only votes to commit; the commit or rollback happens when the scope is
					// disposed below.
					_scope.Complete();
				}
			}
			finally
			{
				// Cleared in finally, so even if Complete throws, the scope is still disposed and
				// later calls do nothing.
				_inTransaction = false;
				// The field is cleared before disposing, so no reference to a disposed scope
				// remains.
				var tmp = _scope; _scope = null;

				try
				{
					if (tmp != null)
						tmp.Dispose();

				}
				catch
				{
					if (success) throw;
				}
			}
		}

		/// <summary>Dispose of the transaction - if not explicitly ended by the programmer with a prior call to <see cref="Complete"/>, then the transaction will be rolled back.  Otherwise the operation will be committed.</summary>
		public void Dispose()
		{
			// Without a prior Complete the scope is disposed with no vote: a root scope rolls
			// back, and a nested Required scope aborts the ambient transaction it joined.
			if (!_completed)
				end(false);
			GC.SuppressFinalize(this);
		}

		/// <summary>Mark a transaction as successful and cause it to be committed</summary>
		public void Complete()
		{
			// Set before end, so a following Dispose skips end even if end throws.
			_completed = true;
			end(true);
		}

		/// <summary>Determines if a transaction is currently active in this thread</summary>
		public static bool InTransaction
		{
			// True inside any ambient transaction, including ones not created by this class; false
			// inside a Suppress scope.
			get { return Transaction.Current != null; }
		}

		/// <summary>If not in a transaction, throw an exception</summary>
		public static void AssertInTransaction()
		{
			if (!InTransaction)
				throw new InvalidOperationException("This operation must be executed in transaction");
		}

		#region QOL Wrappers

		#region Wrappers with no options

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options</summary>
		/// <param name="func">Action to execute synchronously within transaction</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec(Action func)
		{
			// Every wrapper funnels into one of the two full overloads; Default isolation resolves
			// to the configured default in Translate.
			Exec(TransactionScopeOption.Required, TransactionIsolation.Default, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction and a DataContext instance using default client options</summary>
		/// <param name="func">Action to execute synchronously within transaction and dtatacontext scope</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec<T>(Action<T> func)
			where T : DataContext, new()
		{
			Exec(TransactionScopeOption.Required, TransactionIsolation.Default, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and returns any value returned by the lambda</summary>
		/// <param name="func">Function to execute synchronously within transaction</param>
		/// <typeparam name="R">Type of result of the func parameter</typeparam>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<R>(Func<R> func)
		{
			return Exec(TransactionScopeOption.Required, TransactionIsolation.Default, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		/// <typeparam name="R">Type of the result from the func parameter</typeparam>
		/// <param name="shouldComplete"></param>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<T, R>(Func<T, R> func, Func<T,bool> shouldComplete = null)
			where T : DataContext, new()
		{
			return Exec<T, R>(TransactionScopeOption.Required, TransactionIsolation.Default, null, func, shouldComplete);
		}

		#endregion

		#region Wrappers with option

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using specified <see cref="TransactionScopeOption"/> setting</summary>
		/// <param name="func">Action to execute synchronously within transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec(TransactionScopeOption option, Action func)
		{
			Exec(option, TransactionIsolation.Default, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec<T>(TransactionScopeOption option, Action<T> func)
			where T : DataContext, new()
		{
			Exec<T>(option, TransactionIsolation.Default, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using specified <see cref="TransactionScopeOption"/> setting and returns any value returned by the lambda</summary>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <param name="func">Function to execute synchronously within transaction</param>
		/// <typeparam name="R">Type of result of the func parameter</typeparam>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<R>(TransactionScopeOption option, Func<R> func)
		{
			return Exec(option, TransactionIsolation.Default, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		/// <typeparam name="R">Type of the result from the func parameter</typeparam>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<T, R>(TransactionScopeOption option, Func<T, R> func)
			where T : DataContext, new()
		{
			return Exec<T, R>(option, TransactionIsolation.Default, null, func);
		}

		#endregion

		#region Wrappers with option and isolation level

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using specified <see cref="TransactionScopeOption"/> setting</summary>
		/// <param name="func">Action to execute synchronously within transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec(TransactionScopeOption option, TransactionIsolation isolation, Action func)
		{
			Exec(option, isolation, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec<T>(TransactionScopeOption option, TransactionIsolation isolation, Action<T> func)
			where T : DataContext, new()
		{
			Exec<T>(option, isolation, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using specified <see cref="TransactionScopeOption"/> setting and returns any value returned by the lambda</summary>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <param name="func">Function to execute synchronously within transaction</param>
		/// <typeparam name="R">Type of result of the func parameter</typeparam>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<R>(TransactionScopeOption option, TransactionIsolation isolation, Func<R> func)
		{
			return Exec(option, isolation, null, func);
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		/// <typeparam name="R">Type of the result from the func parameter</typeparam>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<T, R>(TransactionScopeOption option, TransactionIsolation isolation, Func<T, R> func)
			where T : DataContext, new()
		{
			return Exec<T, R>(option, isolation, null, func);
		}

		#endregion

		#region Wrappers with options, isolation level, timeout

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using specified <see cref="TransactionScopeOption"/> setting</summary>
		/// <param name="func">Action to execute synchronously within transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		/// <param name="timeoutOverride">Specify a TimeSpan to override the timeout level for this unit of work</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec(TransactionScopeOption option, TransactionIsolation isolation, TimeSpan? timeoutOverride, Action func)
		{
			// The Action is adapted to Func<int> so the returning overload can be reused; the 1 is
			// discarded.
			Exec(option, isolation, timeoutOverride,
				   new Func<int>(
					  delegate
					  {
						  func();
						  return 1;
					  }));
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		/// <param name="timeoutOverride">Specify a TimeSpan to override the timeout level for this unit of work</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Exec<T>(TransactionScopeOption option, TransactionIsolation isolation, TimeSpan? timeoutOverride, Action<T> func)
			where T : DataContext, new()
		{
			Exec<T, int>(option, isolation, timeoutOverride,
				   new Func<T, int>(
					  delegate(T x)
					  {
						  func(x);
						  return 1;
					  }));

		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using specified <see cref="TransactionScopeOption"/> setting and returns any value returned by the lambda</summary>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <param name="func">Function to execute synchronously within transaction</param>
		/// <typeparam name="R">Type of result of the func parameter</typeparam>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		/// <param name="timeoutOverride">Specify a TimeSpan to override the timeout level for this unit of work</param>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<R>(TransactionScopeOption option, TransactionIsolation isolation, TimeSpan? timeoutOverride, Func<R> func)
		{
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}

			using (TransactionScopeEx tx = new TransactionScopeEx(option, isolation, timeoutOverride))
			{
				// If func throws, Complete is skipped and leaving the using block disposes the
				// scope without a vote.
				var x = func();

				tx.Complete();
				return x;
			}
		}

		/// <summary>Wraps the execution of <paramref name="func"/> within a transaction using default client options and a valid LINQ to SQL DataContext and returns any value returned by the lambda</summary>
		/// <param name="func">Lambda to execute synchronously within the data context as a transaction</param>
		/// <param name="option">Specify whether to require a transaction or use a transaction already in scope</param>
		/// <typeparam name="T">Type of the data context that will be brought into scope</typeparam>
		/// <typeparam name="R">Type of the result from the func parameter</typeparam>
		/// <param name="isolation">Specify the isolation level for this unit of work</param>
		/// <param name="timeoutOverride">Specify a TimeSpan to override the timeout level for this unit of work</param>
		/// <param name="shouldComplete"></param>
		/// <returns>Result of the func parameter</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public static R Exec<T, R>(TransactionScopeOption option, TransactionIsolation isolation, TimeSpan? timeoutOverride, Func<T, R> func, Func<T,bool> shouldComplete = null)
			 where T : DataContext, new()
		{
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}

			using (TransactionScopeEx tx = new TransactionScopeEx(option, isolation, timeoutOverride))
			{
				R result;

				// The context is created inside the scope, so connections it opens see the ambient
				// transaction.
				var context = new T();
				try
				{
					try
					{
						result = func(context);
					}
					catch (Exception ex)
					{
						// Only SQL errors from contexts deriving from DataContextEx are logged;
						// every exception is rethrown with its stack intact.
						if (DataContextEx.IsSqlError(ex) && context is DataContextEx)
						{
							((DataContextEx)(object)context).LogSqlError(ex);
						}
						throw;
					}

					// shouldComplete lets the caller inspect the context and decline the commit.
					// When it returns false the result is still returned, but the scope is
					// disposed without a vote.
					if (shouldComplete == null || shouldComplete(context))
						tx.Complete();
				}
				finally
				{
					// The context is disposed before the scope ends, so it is released before the
					// commit or rollback happens.
					if (context != null)
						context.Dispose();
				}

				return result;
			}
		}
		#endregion

		#endregion

		// internal only
		internal static System.Transactions.IsolationLevel Translate(TransactionIsolation isolation)
		{
			// Maps the abstract level to a concrete one through configuration. Default is first
			// replaced by cfg.Default; for example, if cfg.Default is High, a Default request
			// returns cfg.High.
			var cfg = Configuration;
			if (isolation == TransactionIsolation.Default)
			{
				if (cfg.Default == TransactionIsolation.Default)
				{
					// Configuration that maps Default to Default leaves no level to choose, so the
					// request fails instead of guessing.
					throw new ArgumentOutOfRangeException("isolation", "Auto transaction requirements cannot be determined.");
				}
				else
				{
					isolation = cfg.Default;
				}
			}

			switch (isolation)
			{
				case TransactionIsolation.Low:
					return cfg.Low;

				case TransactionIsolation.Normal:
				// Normal is also the fallback for any value not listed.
				default:
					return cfg.Normal;

				case TransactionIsolation.High:
					return cfg.High;
			}
		}
	}
}
