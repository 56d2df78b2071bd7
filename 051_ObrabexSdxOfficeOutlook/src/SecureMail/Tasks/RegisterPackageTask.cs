/*
 * Registers a package's MediaInfo with the session's task service and retries failed registrations
 * on a backoff schedule. OnRun calls Register only while IsRegistered is false. Register maps
 * failures to TaskException actions, and OnRun records each failure in Attempt and LastAttemptUtc
 * before rethrowing. ShouldRun uses RetryIntervals to decide when a Failed task may run again, and
 * OnReset clears the counters. MediaInfo, IsRegistered, Attempt and LastAttemptUtc are mapped to
 * XML elements and attributes.
 */
using CommonServiceLocator;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.TaskManager;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using System;
using System.Security.Authentication;
using System.Xml.Serialization;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    public class RegisterPackageTask : BaseTask
    {
        /// <summary>
        /// Backing field, so that the setter can raise OnTaskChanged only on an actual change.
        /// </summary>
        bool _isRegistered;

        public RegisterPackageTask(Guid id)
            : base(id)
        {
        }

        public RegisterPackageTask()
        {
        }

        /// <summary>
        /// Static, so the schedule is built once, when the type is initialized, and shared by every
        /// instance.
        /// </summary>
        static readonly RetryIntervals Intervals = new RetryIntervals();

        protected override void OnRun()
        {
            try
            {
                var session = ServiceLocator.Current.GetInstance<IEsiSession>();

                if (!IsRegistered)
                {
                    Register(session);
                }
            }
            catch (Exception ex)
            {
                // Each failure increments Attempt and stamps LastAttemptUtc before rethrowing;
                // ShouldRun uses both to pick the next retry time.
                Globals.SwitchAddin.Trace(AddinEventIds.RegisterPackageTaskFailed, MediaInfo.Id.ToString(), ex.ToString());
                Attempt++;
                LastAttemptUtc = DateTime.UtcNow;
                throw;
            }
        }

        void Register(IEsiSession session)
        {
            try
            {
                session.Tasks().RegisterPackage(MediaInfo);
                IsRegistered = true;
            }
            catch (ConnectionPointException cex)
            {
                // Connection-point errors map to TaskAction.Raise, network errors to
                // RetryImmediately, credential errors to RequestReauthentication, and anything
                // else to Raise with an internal error message.
                throw new TaskException(TaskAction.Raise, cex.Message, cex);
            }
            catch (Exception ex)
            {
                if (ex is System.Net.WebException) throw new TaskException(TaskAction.RetryImmediately, "Failed to connect to switch server", ex);
                if (ex is InvalidCredentialException) throw new TaskException(TaskAction.RequestReauthentication, ex.Message, ex);

                throw new TaskException(TaskAction.Raise, "Internal error", ex);
            }
        }

        public override bool ShouldRun()
        {
            if (State == TaskState.Failed)
            {
                // Attempt counts failures. After the third failure, GetInterval(2) gives 30
                // seconds by default, and the task runs again once LastAttemptUtc plus 30 seconds
                // has passed. After the ninth failure, GetInterval(9) returns null with the
                // defaults, and the task stays failed.
                var interval = Intervals.GetInterval(Attempt - 1);
                if (interval == null)
                {
                    return false;
                }

                // A missing LastAttemptUtc counts as DateTime.MinValue, which makes the retry due
                // at once.
                return LastAttemptUtc.GetValueOrDefault(DateTime.MinValue) + interval.Value < DateTime.UtcNow;
            }
            return base.ShouldRun();
        }

        /// <summary>
        /// Clears the retry history, so a reset task starts again from the first interval.
        /// </summary>
        protected override void OnReset()
        {
            LastAttemptUtc = null;
            Attempt = 0;
            base.OnReset();
        }

        [XmlElement("mediaInfo")]
        public MediaInfo MediaInfo { get; set; }

        [XmlAttribute("isRegistered")]
        public bool IsRegistered
        {
            get => _isRegistered;
            set
            {
                // Only a changed value raises OnTaskChanged.
                if (_isRegistered != value)
                {
                    _isRegistered = value;
                    OnTaskChanged(EventArgs.Empty);
                }
            }
        }

        [XmlAttribute("attempt")]
        public int Attempt { get; set; }

        [XmlElement("lastAttempt")]
        public DateTime? LastAttemptUtc { get; set; }

        protected override string getTaskType()
        {
            return TaskTypes.RegisterPackage;
        }

        public override TaskInformation ToTaskInformation()
        {
            var taskInformation = base.ToTaskInformation();
            // Uses the media label when Contents is present, and the task Id otherwise.
            taskInformation.Description = MediaInfo.Contents != null ? MediaInfo.Contents.MediaLabel : Id.ToString();
            return taskInformation;
        }
    }

    /// <summary>
    /// Holds the ordered retry delays, indexed by the zero-based failure count.
    /// </summary>
    internal class RetryIntervals
    {
        private readonly TimeSpan[] _intervals;

        static readonly TimeSpan[] DefaultIntervals =
        new[]
        {
            TimeSpan.FromSeconds(5),
            TimeSpan.FromSeconds(10),
            TimeSpan.FromSeconds(30),
            TimeSpan.FromSeconds(60),
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(10),
            TimeSpan.FromMinutes(30),
            TimeSpan.FromHours(4),
            TimeSpan.FromHours(24)
        };

        static TimeSpan[] GetIntervals()
        {
            // A user setting such as "00:00:05;00:01:00" replaces the defaults with those two
            // intervals. If any entry fails TimeSpan.TryParse, the whole setting is ignored and
            // the defaults are used.
            var registrationRetryIntervals = Internal.SdxUserSettings.RegRetryIntervals;
            if (!string.IsNullOrEmpty(registrationRetryIntervals))
            {
                var intervals = new System.Collections.Generic.List<TimeSpan>();
                foreach (var interval in registrationRetryIntervals.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (TimeSpan.TryParse(interval, out TimeSpan result))
                    {
                        intervals.Add(result);
                    }
                    else
                    {
                        return DefaultIntervals;
                    }
                }
                return intervals.ToArray();
            }
            return DefaultIntervals;
        }

        public RetryIntervals()
        {
            _intervals = GetIntervals();
        }

        public TimeSpan? GetInterval(int attempt)
        {
            if (attempt < 0)
            {
                throw new ArgumentOutOfRangeException("attempt must be greater than zero");
            }

            // An index at or past the end of the list means no further retry.
            if (attempt >= _intervals.Length)
            {
                return null;
            }

            return _intervals[attempt];
        }
    }
}
