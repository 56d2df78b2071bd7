using System;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.ControlLibraries.SecureMail.Windows;
using Xunit;

namespace Obrabex.ControlLibraries.SecureMail.Tests
{
    public class SecureMailViewModelTests
    {
        private sealed class Provider : IProgressProvider
        {
            /// <summary>
            /// PerformAction returns this task, so tests end the provider's work by completing or
            /// faulting it.
            /// </summary>
            public readonly TaskCompletionSource<bool> Work = new TaskCompletionSource<bool>();
            public int Cancels;
            public Exception CancelFault;
            public string Status { get; set; }
            public event EventHandler StatusChanged;
            public Task PerformAction() => Work.Task;
            /// <summary>
            /// Counts every call, then ends the work: faulted with CancelFault when one is set,
            /// otherwise completed with true. TrySet calls return false rather than throw if the
            /// work has already ended.
            /// </summary>
            public void Cancel() { Cancels++; if (CancelFault != null) Work.TrySetException(CancelFault); else Work.TrySetResult(true); }
            /// <summary>
            /// Sets Status before raising StatusChanged, so the view model reads the new text when
            /// it handles the event.
            /// </summary>
            public void Report(string status) { Status = status; StatusChanged?.Invoke(this, EventArgs.Empty); }
        }

        private sealed class Reader : IObrabexFileReader
        {
            public string this[string key] => key;
            public string ReplaceWithParameters(string resourceName, params object[] arguments) => resourceName + ":" + arguments[0];
        }

        private static CloseWindowEventArgs WaitForClose(IClosableWindow vm, Action act)
        {
            CloseWindowEventArgs closed = null;
            using (var signal = new ManualResetEventSlim())
            {
                // Subscribes before act runs, so a close raised synchronously inside act is not
                // missed.
                vm.CloseWindow += (o, e) => { closed = e; signal.Set(); };
                act();
                // The wait's result is ignored; on timeout closed stays null and the caller's
                // assertions fail.
                signal.Wait(TimeSpan.FromSeconds(5));
            }
            return closed;
        }

        [Theory]
        [InlineData("Ok", true)]
        [InlineData("Cancel", false)]
        public void Confirmation_closes_the_window_with_the_answer(string button, bool expected)
        {
            var vm = new ConfirmationDialogViewModel("Send?", null);
            // The "Ok" row runs OkCommand and expects true; the "Cancel" row runs CancelCommand
            // and expects false.
            var closed = WaitForClose(vm, () => (button == "Ok" ? vm.OkCommand : vm.CancelCommand).Execute(null));
            Assert.Equal(expected, closed.DialogResult);
            Assert.True(closed.SetDialogResult);
        }

        [Fact]
        public void Progress_shows_the_status_and_closes_with_true_on_success()
        {
            var provider = new Provider();
            var vm = new SimpleProgressWindowViewModel(provider, setDialogResult: false);
            Assert.Equal("InProgress", vm.State.ToString());
            provider.Report("Encrypting");
            Assert.Equal("Encrypting", vm.StatusText);
            // Completing the work is what makes the view model close with true and move to
            // Success.
            var closed = WaitForClose(vm, () => provider.Work.SetResult(true));
            Assert.True(closed.DialogResult);
            Assert.False(closed.SetDialogResult);
            Assert.Equal("Success", vm.State.ToString());
        }

        [Fact]
        public void Progress_cancel_asks_the_provider_once_and_closes_with_false()
        {
            var provider = new Provider();
            var vm = new SimpleProgressWindowViewModel(provider, closeOnSuccess: false);
            // The command disables itself after one use (checked at the end), and the provider is
            // asked to cancel exactly once.
            var closed = WaitForClose(vm, () => vm.CancelCommand.Execute(null));
            Assert.False(closed.DialogResult);
            Assert.Equal(1, provider.Cancels);
            Assert.False(vm.CancelCommand.CanExecute(null));
        }

        [Fact]
        public void Progress_failure_keeps_the_window_open_with_the_message_until_cancel()
        {
            var provider = new Provider();
            var vm = new SimpleProgressWindowViewModel(provider);
            var closes = 0;
            vm.CloseWindow += (o, e) => closes++;
            provider.Work.SetException(new InvalidOperationException("No key"));
            // The fault is handled asynchronously, so the test spins until the state reads Fail
            // before checking the text.
            SpinWait.SpinUntil(() => vm.State.ToString() == "Fail", TimeSpan.FromSeconds(5));
            Assert.Equal("No key", vm.StatusText);
            Assert.Equal(0, closes);
            var closed = WaitForClose(vm, () => vm.CancelCommand.Execute(null));
            Assert.False(closed.DialogResult);
            // Once the work has failed, cancel only closes the window and does not call the
            // provider.
            Assert.Equal(0, provider.Cancels);
        }

        [Fact]
        public void Progress_that_fails_on_cancel_can_still_be_closed()
        {
            // Cancel will fault the work with an OperationCanceledException instead of completing
            // it.
            var provider = new Provider { CancelFault = new OperationCanceledException("Stopped") };
            var vm = new SimpleProgressWindowViewModel(provider);
            vm.CancelCommand.Execute(null);
            SpinWait.SpinUntil(() => vm.State.ToString() == "Fail", TimeSpan.FromSeconds(5));
            // After a failed cancel the command is enabled again, so a second execution can close
            // the window.
            Assert.True(vm.CancelCommand.CanExecute(null));
            var closed = WaitForClose(vm, () => vm.CancelCommand.Execute(null));
            Assert.False(closed.DialogResult);
        }

        [Fact]
        public void Task_dialog_shows_the_client_version_and_rejects_a_progress_outside_0_to_1()
        {
            FileReaderCache.ObrabexFileReader = new Reader();
            var vm = new TaskDialogViewModel { Version = new Version(24, 3, 112, 7) };
            Assert.Equal("TaskDialogVersionFormat1:24.03.112.7", vm.ClientVersion);
            vm.ProgressPercentage = 1.0;
            // 1.0 is accepted as the upper bound, while 1.5 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => vm.ProgressPercentage = 1.5);
        }
    }
}
