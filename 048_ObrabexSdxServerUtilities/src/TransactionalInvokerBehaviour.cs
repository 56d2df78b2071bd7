/*
 * Hooks a TransactionalInvoker into the WCF dispatch of an operation, and defines
 * TransactionalInvokeAttribute, a method attribute carrying a wrap mode, a TransactionScopeOption
 * and an isolation level. TransactionalInvokerBehaviour acts only on the service side:
 * ApplyDispatchBehavior wraps the operation's current invoker, handing it the service type given
 * at construction and the operation's synchronous method. The attribute's constructors all chain
 * down to the three-argument one, filling unset values with defaults.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Transactions;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// WCF Operation behaviour, definition
    /// </summary>
    public class TransactionalInvokerBehaviour : IOperationBehavior
    {
        // The type of the service
        private readonly Type _serviceType;

        /// <summary>
        /// The service type is kept only to pass to each TransactionalInvoker built in
        /// ApplyDispatchBehavior.
        /// </summary>
        public TransactionalInvokerBehaviour(Type serviceType)
        {
            _serviceType = serviceType;
        }

        /// <summary>
        /// The binding, client and validation hooks are left empty because the behaviour changes
        /// dispatch only.
        /// </summary>
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
        }

        /// <summary>
        /// Catch the dispatch behavior, decorate.
        /// </summary>
        /// <param name="operationDescription"></param>
        /// <param name="dispatchOperation"></param>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            // The invoker already set on the operation is handed to the new one, which takes its
            // place; applying this behaviour twice would wrap a TransactionalInvoker inside
            // another.
            dispatchOperation.Invoker = new TransactionalInvoker(dispatchOperation.Invoker, _serviceType, operationDescription.SyncMethod);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }

    /// <summary>
    /// Attribute to control the behaviour, can decorate methods
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
    public class TransactionalInvokeAttribute : Attribute
    {
        /// <summary>
        /// WrapMode - controls whether to apply transaction or not
        /// </summary>
        public TransactionWrapMode WrapMode
        {
            get;
            set;
        }

        /// <summary>
        /// TransactionScopeOption - controls how to apply the transaction
        /// </summary>
        public TransactionScopeOption Option
        {
            get;
            set;
        }

        /// <summary>
        /// Transaction isolation level required, will go into TransactionScope
        /// </summary>
        public TransactionIsolation Isolation
        {
            get;
            set;
        }

        /// <summary>
        /// With no arguments, the constructor chain yields WrapMode IfNoAmbient, Option Required
        /// and Isolation Default.
        /// </summary>
        public TransactionalInvokeAttribute()
            : this(TransactionWrapMode.IfNoAmbient)
        {
        }

        public TransactionalInvokeAttribute(TransactionWrapMode wrap)
            : this(wrap, TransactionIsolation.Default)
        {
        }

        /// <summary>
        /// Giving only an isolation level, or only a scope option as below, sets WrapMode to Always
        /// rather than IfNoAmbient.
        /// </summary>
        public TransactionalInvokeAttribute(TransactionIsolation req)
            : this(TransactionWrapMode.Always, req)
        {
        }

        public TransactionalInvokeAttribute(TransactionScopeOption option, TransactionIsolation isolation)
            : this(TransactionWrapMode.Always, option, isolation)
        {
        }

        public TransactionalInvokeAttribute(TransactionScopeOption option)
            : this(TransactionWrapMode.Always, option, TransactionIsolation.Default)
        {
        }

        /// <summary>
        /// Every constructor that takes no scope option ends here, so Option is Required unless
        /// given.
        /// </summary>
        public TransactionalInvokeAttribute(TransactionWrapMode wrap, TransactionIsolation isolation)
            : this(wrap, TransactionScopeOption.Required, isolation)
        {
        }

        public TransactionalInvokeAttribute(TransactionWrapMode wrap, TransactionScopeOption option, TransactionIsolation isolation)
        {
            WrapMode = wrap;
            Option = option;
            Isolation = isolation;
        }
    }
}
