/*
 * A data context that, when the DB trace source is verbose, collects the SQL text written to its
 * Log and traces it line by line under a per-context eight-digit number. It also turns SQL-related
 * exceptions into trace messages prefixed with the same number. The nested writer buffers text
 * until a line break or flush, then emits and clears it; disposing the context flushes what
 * remains. The generic subclass hands TransactionScopeEx.Exec a delegate typed to the concrete
 * context.
 */
using Obrabex.Common.Diagnostics;
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Transactions;

namespace Obrabex.Sdx.Server.Utilities
{
    public class DataContextEx : SharedDataContext
    {
        // this counter is for ordering of for up to 99999999 statements
        static int s_statementCounter;

        static readonly TraceSourceEx s_trace = TraceSourceEx.Create("DB");

        /// <summary>
        /// Hash of the last error message logged, -1 before any error; used to skip tracing the
        /// same message twice in a row.
        /// </summary>
        int _excHashCode = -1;

        // the staement correlation id:
        int getContextNo()
        {
            // The number is taken from the shared counter on first use only, so all statements and
            // errors from one context carry the same number; e.g. the first context to need one
            // gets 1 and prints SQL00000001.
            if (_cNo != -1)
                return _cNo;
            return _cNo = Interlocked.Increment(ref s_statementCounter);
        }

        int _cNo = -1;

        void createLog()
        {
            // Without verbose tracing _log stays null and Log is set to null, so no SQL text is
            // captured.
            if (s_trace.IsVerbose)
                _log = new FlushOnNewLine(getContextNo);

            Log = _log;
        }

        FlushOnNewLine _log;

        protected override void Dispose(bool disposing)
        {
            // Disposing the writer flushes any buffered SQL before the context goes away.
            if(disposing)
                _log?.Dispose();
            _log = null;
            base.Dispose(disposing);
        }

        class FlushOnNewLine : StringWriter
        {
            readonly Func<int> _getContextNo;

            public FlushOnNewLine(Func<int> getContextNo)
            {
                _getContextNo = getContextNo;
            }

            public override void Write(string value)
            {
                base.Write(value);
                // Text is traced as soon as a written chunk contains a line break, rather than
                // waiting for WriteLine.
                if (value != null && value.Contains('\n'))
                    Flush();
            }

            public override void WriteLine()
            {
                base.WriteLine();
                Flush();
            }

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                Flush();
            }

            public override void Flush()
            {
                base.Flush();
                var sql = GetStringBuilder().ToString();
                // Each buffered line gets the SQL prefix, trailing whitespace is trimmed, and the
                // buffer is cleared so text is traced once; an empty buffer traces nothing.
                if (sql.Length > 0)
                {
                    s_trace.Trace(TraceEventType.Verbose, DbTraceEvents.Sql1, sql.AddPrefixPerLine($"SQL{_getContextNo?.Invoke():00000000}: ").TrimEnd());
                    GetStringBuilder().Length = 0;
                }
            }

            protected override void Dispose(bool disposing)
            {
                Flush();
                base.Dispose(disposing);
            }
        }

        public DataContextEx(string connection, MappingSource mappingSource) : base(connection, mappingSource)
        {
            createLog();
        }
        public DataContextEx(IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource)
        {
            createLog();
        }

        public static bool IsSqlError(Exception e)
        {
            if (e == null) return false;

            return e is SqlException
                || e is ChangeConflictException
                || e is ForeignKeyReferenceAlreadyHasValueException
                || e is DuplicateKeyException;
        }

        public void LogSqlError(Exception e)
        {
            if (e == null) return;

            string myErr = getErrorMessage(e);
            // A message whose hash matches the previous one is not traced again, so consecutive
            // repeats appear once. Pending SQL is flushed first so the failing statement precedes
            // the error in the trace.
            if (myErr.GetHashCode() != _excHashCode)
            {
                _log?.Flush();
                s_trace.Trace(DbTraceEvents.SqlError1, myErr);
            }

            _excHashCode = myErr.GetHashCode();
        }

        string getErrorMessage(Exception e)
        {
            string str;
            if (e is ChangeConflictException)
                str = serializeForLog((ChangeConflictException)e);
            else if (e is SqlException)
            {
                var sb = new StringBuilder();
                sb.AppendFormat(e.GetType().FullName + ":");
                // A SqlException can hold several errors, and each is appended with its number,
                // class, state, procedure, line and message.
                foreach (SqlError err in ((SqlException)e).Errors)
                {
                    sb.AppendFormat("(Error: {0}, Class:{1}, State:{2}, Proc: {3}, #: {4}): {5}"
                        , err.Number, err.Class, err.State, err.Procedure, err.LineNumber, err.Message);
                }

                str = sb.ToString();
            }
            else
                str = e.Message;
            if (s_trace.IsVerbose)
                str += e.StackTrace;



            // The SQL_ERROR header reuses the context number, so an error can be matched with the
            // SQL lines traced before it.
            var header = $"SQL_ERROR{getContextNo():00000000}: ";
            return str.AddPrefixPerLine(header);
        }

        string serializeForLog(ChangeConflictException e)
        {
            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            {
                sw.WriteLine("ChangeConflictException:");
                sw.WriteLine(e.Message);
                // Conflicts come from the context's ChangeConflicts, not the exception. For each
                // conflicting object the mapped table name is written, then selected public
                // read-write non-indexer properties in name order, then each member conflict with
                // current, original and database values.
                foreach (var occ in ChangeConflicts)
                {
                    var t = occ.Object.GetType();
                    var mtable = Mapping.GetTable(t);
                    sw.WriteLine("Table name: {0}", mtable.TableName);

                    // Print out the members of the entity that are in conflict.
                    foreach (var property in t.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0).OrderBy(property => property.Name))
                    {
                        if (occ.MemberConflicts.Any(c => c.Member.Name != property.Name)) continue;
                        sw.WriteLine("\tMember: {0}", property.Name);
                        sw.WriteLine("\t\tCurrent value: {0}", property.GetGetMethod().Invoke(occ.Object, new object[] { }));
                    }


                    sw.WriteLine("\t-- Conflicts Start Here --", mtable.TableName);
                    foreach (var memConf in occ.MemberConflicts)
                    {
                        sw.WriteLine("\tMember: {0}", memConf.Member.Name);
                        sw.WriteLine("\t\tCurrent value: {0}", memConf.CurrentValue);
                        sw.WriteLine("\t\tOriginal value: {0}", memConf.OriginalValue);
                        sw.WriteLine("\t\tDatabase value: {0}", memConf.DatabaseValue);
                    }
                }

                sw.WriteLine();
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Derived names the concrete context type itself, so each RunTran overload gives
    /// TransactionScopeEx.Exec a delegate typed to that context.
    /// </summary>
    public abstract class DataContextEx<Derived> : DataContextEx where Derived : DataContextEx<Derived>, new()
    {
        public DataContextEx(string connection, MappingSource mappingSource) : base(connection, mappingSource) { }
        public DataContextEx(IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource) { }

        // Right now we only use read committed. Leave it to here if we need a new standard isolation later

        [System.Diagnostics.DebuggerStepThrough]
        public static void RunTran(Action<Derived> action)
        {
            TransactionScopeEx.Exec(action);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static T RunTran<T>(Func<Derived, T> action)
        {
            return TransactionScopeEx.Exec(action);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static T RunTran<T>(TransactionScopeOption req, Func<Derived, T> action)
        {
            // Overloads without an isolation argument pass TransactionIsolation.Default, and those
            // taking a scope option pass null as the third Exec argument.
            return TransactionScopeEx.Exec(req, TransactionIsolation.Default, null, action);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void RunTran(TransactionScopeOption req, Action<Derived> action)
        {
            TransactionScopeEx.Exec(req, TransactionIsolation.Default, null, action);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static T RunTran<T>(TransactionScopeOption req, TransactionIsolation iso, Func<Derived, T> action)
        {
            return TransactionScopeEx.Exec(req, iso, null, action);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void RunTran(TransactionScopeOption req, TransactionIsolation iso,  Action<Derived> action)
        {
            TransactionScopeEx.Exec(req, iso, null, action);
        }
    }

}
