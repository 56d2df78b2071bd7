using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Simulates a pass-by-value of the full "stack" (pun intended) - i.e. a persistent (immutable) stack.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    internal class LogicalOperationStack<T> : IEnumerable<T>
    {
        /// <summary>
        /// Nodes are never changed after construction. Push shares the existing tail, so a stack
        /// captured by a child async flow is unaffected by later pushes or pops elsewhere.
        /// </summary>
        private readonly T _head;
        private readonly LogicalOperationStack<T> _tail;

        private LogicalOperationStack(T head, LogicalOperationStack<T> tail)
        {
            _head = head;
            _tail = tail;
        }

        /// <summary>
        /// The shared empty node is marked by a null tail; its head is only a placeholder and is
        /// never returned.
        /// </summary>
        private static readonly LogicalOperationStack<T> s_empty = new LogicalOperationStack<T>(default(T), null);

        /// <summary>
        /// Gets an empty stack.
        /// </summary>
        public static LogicalOperationStack<T> Empty
        {
            get { return s_empty; }
        }

        /// <summary>
        /// Gets whether the stack is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return _tail == null; }
        }

        /// <summary>
        /// Pushes the value on to the stack.
        /// </summary>
        /// <param name="value">The value to push.</param>
        /// <returns>The new stack.</returns>
        public LogicalOperationStack<T> Push(T value)
        {
            return new LogicalOperationStack<T>(value, this);
        }

        /// <summary>
        /// Returns the object at the top of the stack without removing it.
        /// </summary>
        /// <returns>The object at the top.</returns>
        public T Peek()
        {
            // Peek and both Pop overloads throw on the empty stack.
            if (this == s_empty) throw new InvalidOperationException("Stack is empty");
            return _head;
        }

        /// <summary>
        /// Removes the object at the top of the stack and returns it.
        /// </summary>
        /// <param name="value">The value at the top of the stack.</param>
        /// <returns>The remaining stack.</returns>
        public LogicalOperationStack<T> Pop(out T value)
        {
            value = this.Peek();
            return _tail;
        }

        /// <summary>
        /// Removes the object at the top of the stack.
        /// </summary>
        /// <returns>The remaining stack.</returns>
        public LogicalOperationStack<T> Pop()
        {
            this.Peek();
            return _tail;
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Enumerates from the top of the stack to the bottom. Each level nests another iterator,
        /// so the cost grows with depth.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            if (_tail == null)
                yield break;

            yield return _head;
            foreach (var item in _tail)
                yield return item;
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    [Serializable]
    public class LogicalFlow : IDisposable
    {
        static readonly string s_name = typeof(LogicalFlow).FullName;

        private bool _disposed;

        private static LogicalOperationStack<ILogicalOperation> LogicalStack
        {
            // The logical call context flows into async continuations and child work. When nothing
            // is stored, the empty stack is used, so this getter never returns null.
            get { return CallContext.LogicalGetData(s_name) as LogicalOperationStack<ILogicalOperation> ?? LogicalOperationStack<ILogicalOperation>.Empty; }
            set { CallContext.LogicalSetData(s_name, value); }
        }
        public static IEnumerable<ILogicalOperation> Stack
        {
            get { return LogicalStack; }
        }

        /// <summary>
        /// Searches from the innermost operation outward and returns the first one of type T, or
        /// default when none matches.
        /// </summary>
        public static T LastOrDefault<T>()
            where T : ILogicalOperation
        {
            var stack = LogicalStack;
            if (!stack.IsEmpty)
            {
                foreach (var subActivity in stack)
                    if (subActivity is T)
                        return (T)subActivity;
            }
            return default(T);
        }

        public static ILogicalOperation Current
        {
            get
            {
                var stack = LogicalStack;
                return stack.IsEmpty ? null : stack.Peek();
            }
        }

        public LogicalFlow(ILogicalOperation push)
        {
            if (push == null)
                throw new ArgumentNullException("push");

            // The stored reference is replaced instead of the stack being mutated, so parallel
            // flows that already captured the old stack keep their own chain.
            LogicalStack = LogicalStack.Push(push);
        }

        /// <summary>
        /// Pops once per instance, and repeated Dispose calls have no further effect. It pops
        /// whatever is on top, so instances must be disposed in reverse order of creation, as
        /// nested using blocks do.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
                LogicalStack = LogicalStack.Pop();

            _disposed = true;
        }
    }

    [Serializable]
    public class LogicalFlowApplication : ILogicalOperation
    {
        public Guid Id { get; }
        public string RoleName { get; set; }
        public string RoleInstance { get; set; }
        public string NodeName { get; set; }
        public string Version { get; set; }
        public static LogicalFlowApplication Default { get; set; }
    }
}
