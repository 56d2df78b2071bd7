/*
 * A fluent builder that runs an action inside a chain of wrappers chosen by flags. Create captures
 * the calling member's name, and the With methods set the flags. Execute builds nested delegates
 * around the action and runs them, passing one delegate logger to both the action and the
 * wrappers. Each Execute call creates a fresh logger and fresh wrapper instances.
 */
using Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateLoggers;
using Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateWrappers;
using System;
using System.Runtime.CompilerServices;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal class SafeExecutionBuilder
    {
        private readonly string _name;
        private readonly bool _isStartup;
        private bool _logging;
        private bool _timer;
        private bool _shutdownAddinOnFailure;

        private SafeExecutionBuilder(bool isStartup, string name)
        {
            _isStartup = isStartup;
            _name = name;
        }

        /// <summary>
        /// The name defaults to the caller's member name through CallerMemberName; an explicit null
        /// or empty name throws.
        /// </summary>
        public static SafeExecutionBuilder Create(bool isStartup = false, [CallerMemberName] string name = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException($"'{nameof(name)}' cannot be null or empty.", nameof(name));
            }

            return new SafeExecutionBuilder(isStartup, name);
        }

        public SafeExecutionBuilder WithLoggingBeforeAndAfter()
        {
            _logging = true;

            return this;
        }

        public SafeExecutionBuilder WithTimer()
        {
            _timer = true;

            return this;
        }

        public SafeExecutionBuilder WithShutdownAddinOnFailure()
        {
            _shutdownAddinOnFailure = true;

            return this;
        }

        public void Execute(Action<IDelegateLogger> userAction)
        {
            // A logger that cannot be created falls back to NullDelegateLogger, so the action
            // still runs without tracing.
            var logger = TraceSourceDelegateLogger.Create().Map(o => o, f => new NullDelegateLogger());
            
            Action userActionWithDelegate = () => userAction?.Invoke(logger);
            // Each wrap goes around the previous one, so later wraps are outer. For a non-startup
            // call with logging and timer, TryCatch runs Timing, which runs LogBefore, the action
            // and LogAfter. If the action throws, LogAfter and the timing entry are skipped and
            // TryCatch logs the exception and swallows it.
            if (_logging)
            {
                userActionWithDelegate = WrapWithDelegate<LoggingBeforeAndAfterDelegateWrapper>(userActionWithDelegate, logger);
            }
            if (_timer)
            {
                userActionWithDelegate = WrapWithDelegate<TimingDelegateWrapper>(userActionWithDelegate, logger);
            }
            if (_isStartup)
            {
                userActionWithDelegate = WrapWithDelegate<StartupTryCatchDelegateWrapper>(userActionWithDelegate, logger);
                // The shutdown wrapper sits outside StartupTryCatch, so it receives the
                // SwitchAddinStartupException, shuts down and swallows it; without this flag the
                // exception reaches the caller.
                if (_shutdownAddinOnFailure)
                {
                    userActionWithDelegate = WrapWithDelegate<ShutdownAddinOnFailureDelegateWrapper>(userActionWithDelegate, logger);
                }
            }
            else
            {
                userActionWithDelegate = WrapWithDelegate<TryCatchDelegateWrapper>(userActionWithDelegate, logger);
            }
            //Innermost: user's method execution

            userActionWithDelegate();
        }

        private Action WrapWithDelegate<TDelegateWrapper>(Action action, IDelegateLogger logger) where TDelegateWrapper : class, IDelegateWrapper, new()
        {
            return () =>
            {
                // A new wrapper instance is made on every run; none of the shown wrappers hold
                // state.
                var previousDelegate = new TDelegateWrapper();
                previousDelegate.Execute(_name, logger, action);
            };
        }
    }
}
