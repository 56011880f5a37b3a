using System;
using System.Reflection;
using System.Transactions;

namespace DORNEFEN.Data
{
    public static class Transactie
    { 
        /// <summary>
        /// Writes private static fields of TransactionManager through reflection. This raises the
        /// machine-wide ceiling that System.Transactions applies to every scope timeout. The field
        /// names are those of .NET's TransactionManager.
        /// </summary>
        public static void OverrideMaximumTimeout(TimeSpan timeout)
        {
            var managerType = typeof(TransactionManager);
            var cachedMaxTimeoutField = managerType.GetField("s_cachedMaxTimeout", BindingFlags.Static | BindingFlags.NonPublic);
            var maximumTimeoutField = managerType.GetField("s_maximumTimeout", BindingFlags.Static | BindingFlags.NonPublic);

            // Marking the cached flag true keeps the manager from reloading its configured maximum
            // and overwriting the value set next.
            cachedMaxTimeoutField.SetValue(null, true);
            maximumTimeoutField.SetValue(null, timeout);
        }

        public static TransactionScope NewTransaction()
        {
            // A Timeout of zero means an unlimited scope to System.Transactions. The configured
            // maximum timeout still caps it unless it has been overridden.
            var transactionOptions = new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = TimeSpan.FromSeconds(0)
            };

            // Required joins an ambient transaction when one exists. In that case these options
            // must agree with the outer one, or the constructor throws. Async flow lets the scope
            // survive await continuations.
            return new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled);
        }

        public static TransactionOptions TransactionOptions()
        {
            return new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromSeconds(0) };
        }
    }
}
