using System;
using System.Data.Linq;
using System.Transactions;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Wrapper class for encapsulating changes to a DataContext connection so that multiple linq objects 
    /// living behind single DataContext are sharing the same connection
    /// </summary>
    public class SharedConnectionScope : IDisposable
    {
        private SharedDataContext.SharedConnection transaction;

        /// <summary>
        /// Registers dt.Connection for sharing until Dispose; Dispose tolerates a null result from
        /// UseSharedConnection.
        /// </summary>
        public SharedConnectionScope(DataContext dt)
        {
            transaction = SharedDataContext.SharedConnection.UseSharedConnection(dt.Connection);
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                transaction.Dispose();
            }
        }
    }
}
