using System;
using System.Reflection;
using System.ServiceModel.Dispatcher;
using System.Transactions;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Runs a WCF operation inside a TransactionScopeEx when the service method carries
    /// <see cref="TransactionalInvokeAttribute"/> and its wrap mode asks for one.
    /// </summary>
    public class TransactionalInvoker : IOperationInvoker
    {
        private readonly IOperationInvoker _inner;
        private readonly TransactionalInvokeAttribute _attribute;

        public TransactionalInvoker(IOperationInvoker inner, Type serviceType, MethodInfo method)
        {
            _inner = inner;
            // The attribute may sit on the contract method or on the service's implementation of it.
            _attribute = method?.GetCustomAttribute<TransactionalInvokeAttribute>(true)
                ?? serviceType?.GetMethod(method?.Name ?? "", Array.ConvertAll(method?.GetParameters() ?? new ParameterInfo[0], p => p.ParameterType))?.GetCustomAttribute<TransactionalInvokeAttribute>(true);
        }

        public bool IsSynchronous => _inner.IsSynchronous;
        public object[] AllocateInputs() => _inner.AllocateInputs();

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            // With no attribute or Never, the call runs as it is. IfNoAmbient runs inside an
            // existing ambient transaction instead of opening a scope.
            if (_attribute == null || _attribute.WrapMode == TransactionWrapMode.Never
                || (_attribute.WrapMode == TransactionWrapMode.IfNoAmbient && Transaction.Current != null))
                return _inner.Invoke(instance, inputs, out outputs);

            using (var scope = new TransactionScopeEx(_attribute.Option, _attribute.Isolation))
            {
                var result = _inner.Invoke(instance, inputs, out outputs);
                // This is reached only when the inner call returns; an exception leaves the scope
                // uncompleted when it is disposed.
                scope.Complete();
                return result;
            }
        }

        /// <summary>
        /// Asynchronous calls pass straight through and never get a scope.
        /// </summary>
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) => _inner.InvokeBegin(instance, inputs, callback, state);
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) => _inner.InvokeEnd(instance, out outputs, result);
    }
}
