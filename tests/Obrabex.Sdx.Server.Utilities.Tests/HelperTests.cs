/*
 * Exercises the server utility helpers one at a time through their public calls, with no state
 * shared between tests. The checks cover filename cleaning, flag tests, two caches, running a
 * console process, a stream copy limited by a predicate, a critical section's timeouts, a refused
 * transaction commit, template expansion and command-line number parsing. Each test builds its own
 * objects and asserts only on what that helper returns or throws.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Obrabex.Sdx.Server.Utilities;
using Obrabex.Sdx.Server.Utilities.S3;
using Xunit;

public class HelperTests
{
    [Theory]
    [InlineData("ingestionstate.a/b:c.log", "ingestionstate.a_b_c.log")]
    [InlineData("..", "__")]
    public void SecureFilename_LeavesNoPathOrReservedChars(string input, string expected)
    {
        // Slashes and colons become underscores, and a name made only of dots ("..") becomes
        // underscores as well, so it can't point to a parent directory.
        Assert.Equal(expected, input.SecureFilename());
    }

    [Fact]
    public void Has_NeedsEveryBitOfTheFlag()
    {
        var o = S3RequestBuilderOptions.KeepAlive;
        Assert.True(o.Has(S3RequestBuilderOptions.KeepAlive));
        // Has is true only when every bit of the argument is set; KeepAlive alone lacks RawHttp,
        // so the combined flag gives false.
        Assert.False(o.Has(S3RequestBuilderOptions.KeepAlive | S3RequestBuilderOptions.RawHttp));
    }

    [Fact]
    public void SimpleCache_ServesInsertedValue_UntilCleared()
    {
        var cache = new SimpleCache(new SimpleCacheDictionaryBackend(TimeSpan.FromMinutes(1)), "t", TimeSpan.FromMinutes(1));
        int calls = 0;
        // The first Get runs the factory and stores 5; the second is served from the cache without
        // calling its factory; after Clear the factory runs again, so calls ends at 2.
        Assert.Equal(5, cache.Get("k", () => { calls++; return 5; }));
        Assert.Equal(5, cache.Get("k", () => { calls++; return 6; }));
        cache.Clear();
        Assert.Equal(6, cache.Get("k", () => { calls++; return 6; }));
        Assert.Equal(2, calls);
    }

    [Fact]
    public void TimedCache_DropsExpiredEntries()
    {
        var c = new TimedCache<string, int>(TimeSpan.FromMinutes(1));
        // The expiry is a millisecond in the past, so Get falls back to the -1 passed as its
        // default.
        c.Put("a", 1, DateTime.UtcNow.AddMilliseconds(-1));
        Assert.Equal(-1, c.Get("a", -1));
    }

    [Fact]
    public void ExecExternalConsole_ReturnsExitCodeAndOutput()
    {
        // Skipped where there is no /bin/sh.
        if (!File.Exists("/bin/sh")) return;
        var rc = ProcessTools.ExecExternalConsole("/bin/sh", "-c \"echo hi; exit 3\"", null, TimeSpan.FromSeconds(20), out var stdOut, out _);
        Assert.Equal(3, rc);
        Assert.Equal("hi", stdOut.Trim());
        // This overload takes job limits and text for the child's standard input, which cat echoes
        // back.
        rc = ProcessTools.ExecExternalConsole("/bin/sh", "-c cat", null, new ChildProcessJobLimits { UserTimeLimit = TimeSpan.FromSeconds(10) }, "typed", out stdOut, out _);
        Assert.Equal(0, rc);
        Assert.Equal("typed", stdOut.Trim());
    }

    [Fact]
    public void CopyTo_StopsWhenPredicateSaysNo()
    {
        var dest = new MemoryStream();
        // The copy is expected to stop after one 4-byte chunk of the 10 bytes, since n < 4 no
        // longer holds.
        new MemoryStream(new byte[10]).CopyTo(dest, 4, n => n < 4);
        Assert.Equal(4, dest.Length);
    }

    [Fact]
    public void CriticalSection_TimedOutWait_ThrowsAndLeavesTheCallbackUnrun()
    {
        var cs = new AsyncCriticalSection();
        var ran = false;
        // The section is held inside this callback, so both nested waits time out after 20 ms and
        // neither callback sets ran.
        cs.Run(() =>
        {
            Assert.Throws<TimeoutException>(() => cs.Run(TimeSpan.FromMilliseconds(20), () => ran = true));
            var pending = cs.RunAsync(TimeSpan.FromMilliseconds(20), () => { ran = true; return Task.CompletedTask; });
            Assert.Throws<TimeoutException>(() => pending.GetAwaiter().GetResult());
        });
        Assert.False(ran);
    }

    [Fact]
    public void TransactionScopeEx_Exec_ThrowsWhenTheCommitIsRefused()
    {
        // The enlisted participant refuses the commit, so nothing is committed.
        Assert.Throws<TransactionAbortedException>(() => TransactionScopeEx.Exec(() => Transaction.Current.EnlistVolatile(new Refuser(), EnlistmentOptions.None)));
    }

    [Fact]
    public void Expand_ReplacesVariablesAfterTheLastSection()
    {
        var t = new TemplateExpanderEx { ["a"] = "1", ["b"] = "2" };
        // The {{#note}} section leaves no text, and [[b]] after it is still replaced.
        Assert.Equal("x1y2", t.Expand("x[[a]]{{#note}}y[[b]]"));
    }

    [Fact]
    public void ReadDouble_TakesADecimalPoint()
    {
        Assert.Equal(1.5, new CommandLine(new[] { "1.5" }).ReadDouble());
    }

    class Refuser : IEnlistmentNotification
    {
        /// <summary>
        /// Forcing a rollback in the prepare phase makes the scope's commit fail.
        /// </summary>
        public void Prepare(PreparingEnlistment e) => e.ForceRollback();
        public void Commit(Enlistment e) => e.Done();
        public void Rollback(Enlistment e) => e.Done();
        public void InDoubt(Enlistment e) => e.Done();
    }
}
