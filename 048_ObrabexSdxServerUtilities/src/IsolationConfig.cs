using System;
using System.Transactions;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Class for defining various transaction isolation levels per SDX transaction type. 
    /// Based on this isolation will be defined for application transaction object (Serializable, Repeatable Read, Read Committed) 
    /// </summary>
    public class IsolationConfig
    {
        public IsolationLevel Low;
        public IsolationLevel Normal;
        public IsolationLevel High;
        public TimeSpan Timeout;
        public TransactionIsolation Default;

        public IsolationConfig Clone()
        {
            // Low, Normal, High and Timeout are value types, so changing them on the copy leaves
            // the original untouched.
            return (IsolationConfig)MemberwiseClone();
        }
    }
}
