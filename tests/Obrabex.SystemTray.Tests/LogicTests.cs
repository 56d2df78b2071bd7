/*
 * Checks BaseTask's retry bookkeeping with a small subclass whose OnRun throws the exception set
 * in Fail. It also checks TaskProgress XML binding and MessageBodyCleanup's header filtering on a
 * temp file.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Obrabex.SystemTray;
using Obrabex.SystemTray.Com;
using Xunit;

public class LogicTests
{
    class Task : BaseTask
    {
        public Exception Fail;
        protected override void OnRun() { if (Fail != null) throw Fail; }
        protected override TaskState GetTaskState() { return TaskState.Pending; }
    }

    [Fact]
    public void AFailedTaskWaitsForTheRetryIntervalUntilReset()
    {
        // A Retry failure sets AttemptNo to 1 and clears IsRunning. IsRunningChanged fires twice,
        // once when the task is marked running and once when it is cleared. ShouldRun stays false
        // until Reset.
        var task = new Task { Fail = new PackageProcessingException("busy", PackageProcessingExceptionAction.Retry) };
        int changes = 0;
        task.IsRunningChanged += (s, e) => changes++;
        Assert.True(task.ShouldRun);
        task.MarkAsRunning();
        task.Run();
        Assert.Equal(1, task.AttemptNo);
        Assert.False(task.IsRunning);
        Assert.Equal(2, changes);
        Assert.False(task.ShouldRun);
        task.Reset();
        Assert.True(task.ShouldRun);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CancelledOrNotRetryableFailuresStopTheRetries(bool cancelled)
    {
        // Both a cancellation and an action of None set AttemptNo to int.MaxValue, so the task is
        // not run again.
        var task = new Task { Fail = cancelled ? new PackageProcessingCancelledException() : new PackageProcessingException("bad", PackageProcessingExceptionAction.None) };
        task.Run();
        Assert.Equal(int.MaxValue, task.AttemptNo);
        Assert.False(task.ShouldRun);
    }

    [Fact]
    public void OtherFailuresReachTheCaller()
    {
        // Any other exception reaches the caller. IsRunning is still cleared, and AttemptNo stays
        // 0.
        var task = new Task { Fail = new IOException() };
        task.MarkAsRunning();
        Assert.Throws<IOException>(() => task.Run());
        Assert.False(task.IsRunning);
        Assert.Equal(0, task.AttemptNo);
    }

    [Fact]
    public void TaskProgressIsAProgressElement()
    {
        var progress = (TaskProgress)new XmlSerializer(typeof(TaskProgress)).Deserialize(new StringReader("<progress total=\"10\" done=\"3\"/>"));
        // The progress element's done and total attributes give "3 of 10".
        Assert.Equal("3 of 10", progress.ToString());
    }

    /// <summary>
    /// In the expected output, Subject and the folded X-Folded header are dropped. To and its
    /// continuation line stay only when recipients are included. MIME-Version and the folded
    /// Content-Type stay, and everything after the blank line stays as it is, even "To: y".
    /// </summary>
    [Theory]
    [InlineData(false, "MIME-Version: 1.0\r\nContent-Type: multipart/mixed;\r\n\tboundary=x\r\n\r\nbody\r\nTo: y\r\n")]
    [InlineData(true, "To: a@b\r\n c@d\r\nMIME-Version: 1.0\r\nContent-Type: multipart/mixed;\r\n\tboundary=x\r\n\r\nbody\r\nTo: y\r\n")]
    public void CleanupKeepsTheContentHeadersAndTheBody(bool recipients, string expected)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "Subject: s\r\nTo: a@b\r\n c@d\r\nMIME-Version: 1.0\r\nX-Folded: 1\r\n\tmore\r\nContent-Type: multipart/mixed;\r\n\tboundary=x\r\n\r\nbody\r\nTo: y\r\n", Encoding.ASCII);
        new MessageBodyCleanup { IncludeRecipientHeaders = recipients }.Prepare(file);
        Assert.Equal(expected, File.ReadAllText(file, Encoding.ASCII));
        File.Delete(file);
    }
}
