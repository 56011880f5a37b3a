/*
 * Checks the function timing log of BaseClassMain and sGlobals by plugging a logger factory into
 * sGlobals.LoggerFactory that collects every line as "Level message". The static factory and the
 * FunctieLogs table are shared by all tests, so the class saves the factory and the existing keys
 * first and restores them in Dispose. A new entry gets its key from caller info plus the extra
 * text, and FunctieEind logs it and removes it unless it is averaged.
 */
using System.Collections.Concurrent;
using System.Runtime;
using DORNEFEN.Base;
using DORNEFEN.Core;
using Microsoft.Extensions.Logging;
using Xunit;

namespace DORNEFEN.Tests;

public class FunctieLogTests : IDisposable
{
    // The caller's logger factory: every logger writes "Level message" into Regels.
    sealed class Logboek : ILoggerFactory, ILogger
    {
        public readonly ConcurrentQueue<string> Regels = new();
        public ILogger CreateLogger(string categoryName) => this;
        public void AddProvider(ILoggerProvider provider) { }
        public void Dispose() { }
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            => Regels.Enqueue($"{logLevel} {formatter(state, exception)}");
    }

    readonly ILoggerFactory _oudeFactory = sGlobals.LoggerFactory;
    /// <summary>
    /// The keys present before the test, so that Dispose removes only the keys this test added.
    /// </summary>
    readonly string[] _oudeSleutels = sGlobals.FunctieLogs.Keys.ToArray();
    readonly Logboek _log = new();

    public FunctieLogTests() => sGlobals.LoggerFactory = _log;

    public void Dispose()
    {
        sGlobals.LoggerFactory = _oudeFactory;
        foreach (var sleutel in sGlobals.FunctieLogs.Keys.Except(_oudeSleutels))
            sGlobals.FunctieLogs.TryRemove(sleutel, out _);
    }

    [Fact]
    public void FunctieStartEnEindLoggenDeDuur()
    {
        var bc = new BaseClassMain(new SqlAdmin());
        bc.FunctieStart("stap");
        // Nothing is written until the progress call.
        Assert.Empty(_log.Regels); // the start itself is not logged
        bc.FunctieVoortgang(50);
        bc.FunctieEind("stap");

        Assert.Collection(_log.Regels,
            r => Assert.Matches(@"^Trace FunctieStartEnEindLoggenDeDuur 50% \d{4,}M$", r),
            r => Assert.Matches(@"^Trace \d{4,}M \d{4,}M Start: \d\d:\d\d:\d\d:\d{3}, Duur: 00:00:\d{3}, FunctieLogTests\.FunctieStartEnEindLoggenDeDuur stap$", r));
        // An ended, non-averaged entry leaves the table.
        Assert.DoesNotContain("FunctieLogTests.FunctieStartEnEindLoggenDeDuur stap", sGlobals.FunctieLogs.Keys);
    }

    [Fact]
    public void FunctieLogEindLogtGemiddeldenInStartvolgorde()
    {
        var bc = new BaseClassMain(new SqlAdmin());
        // Without caller info the key is the extra text; averaged runs stay in the table.
        for (int i = 0; i < 2; i++)
        {
            bc.FunctieStart("gem", file: "", member: "");
            bc.FunctieEind("gem", average: true, file: "", member: "");
        }
        Assert.Empty(_log.Regels);
        // Two averaged runs under the one key "gem" add up to a count of 2.
        Assert.Equal(2, sGlobals.FunctieLogs["gem"].Count);

        // A seeded entry whose start time lies earlier than that of "gem", so it must be logged
        // first; 900 ms over 3 runs gives the 300 ms average.
        sGlobals.FunctieLogs["drie"] = new sGlobals.FunctieLog("drie")
        {
            Mem = "0001M", StartTijd = new DateTime(2020, 1, 1, 10, 20, 30, 40), DuurTotaal = TimeSpan.FromMilliseconds(900), Count = 3
        };
        bc.FunctieStart("open", file: "", member: ""); // never ended: stays
        bc.FunctieLogEind();

        Assert.Collection(_log.Regels,
            r => Assert.Matches(@"^Trace 0001M \d{4,}M Count: 0003 Start: 10:20:30:040, Duur average: 00:00:300, Totaal: 00:00:900, drie$", r),
            r => Assert.Matches(@"^Trace \d{4,}M \d{4,}M Count: 0002 Start: .*, gem$", r));
        // The averaged entries are removed by FunctieLogEind, and only the unfinished "open" is
        // left.
        Assert.Equal(["open"], sGlobals.FunctieLogs.Keys.Except(_oudeSleutels));
    }

    [Fact]
    public void StartCleanupLogtHetGeheugenVoorEnNa()
    {
        var latency = GCSettings.LatencyMode;
        try
        {
            // Fires at once; the clean-up itself waits about four seconds between its collections.
            sGlobals.StartCleanup(0);
            Assert.True(SpinWait.SpinUntil(() => !_log.Regels.IsEmpty, TimeSpan.FromSeconds(30)));
            Assert.Matches(@"^Debug Cleanup: Memory voor: \d{4,}M, Memory na: \d{4,}M$", Assert.Single(_log.Regels));
        }
        finally
        {
            GCSettings.LatencyMode = latency; // DoCleanup leaves Batch mode on for the process
        }
    }
}
