/*
 * Tests for the transfer monitor. On Refresh, TaskStateNotifier reads the session's task list and
 * keeps Tasks in step by id. It updates models already shown in place, adds new ones and drops
 * finished ones. TaskActionProvider's commands pass a row's id to the action manager. Session
 * returns its Current list and records each action call as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.ControlLibraries.FileTransferMonitor.Models;
using Obrabex.ControlLibraries.FileTransferMonitor.Views;
using Xunit;

namespace Obrabex.ControlLibraries.FileTransferMonitor.Tests
{
    public class TransferMonitorTests
    {
        private sealed class Session : ISessionTaskInformationProvider, ISessionTaskActionManager
        {
            public List<TaskInformationModel> Current = new List<TaskInformationModel>();
            public readonly List<string> Actions = new List<string>();
            public IEnumerable<TaskInformationModel> ProvideTaskInformation() => Current;
            public void CancelTask(Guid id) => Actions.Add("cancel " + id);
            public void StartTask(Guid id) => Actions.Add("start " + id);
            public void PauseTask(Guid id) => Actions.Add("pause " + id);
        }

        private static readonly Guid A = Guid.NewGuid();
        private static readonly Guid B = Guid.NewGuid();

        /// <summary>
        /// Only id, progress and pause vary; the other flags are false and the last argument is
        /// null.
        /// </summary>
        private static TaskInformationModel Task(Guid id, double progress, bool paused = false) =>
            new TaskInformationModel(id, "report.zip", "TaskStatusUpload", progress, false, paused, false, false, false, null);

        [Fact]
        public void A_tasks_progress_and_state_reach_the_shown_model()
        {
            var session = new Session { Current = { Task(A, 10) } };
            var host = new TaskInformationHostViewModel(new TaskStateNotifier(session), new TaskActionProvider(session));
            host.Refresh();
            var shown = host.Tasks.Single();
            var changed = new List<string>();
            shown.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // A new model instance with the same id must be copied into the shown model, not
            // swapped for it, which Assert.Same checks.
            session.Current = new List<TaskInformationModel> { Task(A, 55, paused: true) };
            host.Refresh();

            Assert.Same(shown, host.Tasks.Single());
            Assert.Equal((55.0, true), (shown.Progress, shown.Paused));
            // Only the changed properties notify, in the order Progress then Paused.
            Assert.Equal(new[] { "Progress", "Paused" }, changed);
        }

        [Fact]
        public void New_tasks_are_added_and_finished_ones_removed()
        {
            var session = new Session { Current = { Task(A, 10) } };
            var notifier = new TaskStateNotifier(session);
            notifier.Refresh();

            session.Current = new List<TaskInformationModel> { Task(B, 0) };
            notifier.Refresh();

            // A, absent from the new list, is removed and B is added.
            Assert.Equal(new[] { B }, notifier.Tasks.Select(t => t.Id));
        }

        [Theory]
        [InlineData("PauseCommand", "pause")]
        [InlineData("ResumeCommand", "start")]
        [InlineData("CancelCommand", "cancel")]
        public void Row_actions_reach_the_action_manager_with_the_task_id(string command, string call)
        {
            var session = new Session();
            var actions = new TaskActionProvider(session);
            // The command is fetched by property name through reflection and run with the row as
            // parameter; ResumeCommand must map to StartTask.
            var row = Task(A, 10);

            ((System.Windows.Input.ICommand)typeof(TaskActionProvider).GetProperty(command).GetValue(actions)).Execute(row);

            Assert.Equal(new[] { call + " " + A }, session.Actions);
        }
    }
}
