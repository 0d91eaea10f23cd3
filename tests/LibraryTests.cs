/*
 * Checks the library parts the game rests on: NotiCenter delivery while observers change,
 * DelegationWorker jobs on scaled time, ObjectPool reuse, and typed fields of a GameInfoTable
 * record. The NotiCenter test needs no scene. The rest create a Play, and the job and pool tests
 * also load the Test scene, so jobs and pooled objects run on a live host.
 */
using System.Collections.Generic;
using CalmeRel;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

// The rules of the game's own library that the game rests on.
public class LibraryTests
{
    [Fact]
    public void SendSkipsAnObserverCancelledDuringItAndCallsOneAddedDuringItOnlyNextTime()
    {
        var center = new NotiCenter();
        var calls = new List<string>();
        // The canceller is declared before the first observer so that observer's lambda can call
        // it.
        NotiCenter.Canceller second = null;
        center.AddObserver(1, (id, p) =>
        {
            calls.Add("first");
            second?.Invoke();
            center.AddObserver(1, (i, q) => calls.Add("added"));
        });
        second = center.AddObserver(1, (id, p) => calls.Add("second"));
        center.AddObserver(2, (id, p) => calls.Add("other id"));

        // The first send calls only first: it cancels second before second is reached, the
        // observer it adds waits for the next send, and id 2 is not sent.
        center.Send(1);
        Assert.Equal(new[] { "first" }, calls);
        // The second send calls first again, which adds one more observer, then the one added last
        // time; this gives first, first, added.
        center.Send(1);
        Assert.Equal(new[] { "first", "first", "added" }, calls);
    }

    [Fact]
    public void JobsRunOnScaledTimeAndStopWhenCancelledOrWhenOneFails()
    {
        using var play = new Play().Load("Test");
        int reserved = 0, periodic = 0, afterFailure = 0;
        DelegationWorker.CreateReservedJob(0.5f, () => reserved++);
        var stopPeriodic = DelegationWorker.CreateJobOnPeriod(0.1f, 10f, () => periodic++);
        DelegationWorker.CreateJobOnUpdate(10f, () => throw new System.InvalidOperationException("job"));
        DelegationWorker.CreateJobOnUpdate(10f, () => afterFailure++);

        // With timeScale 0, one second passes without the reserved or periodic job running.
        Time.timeScale = 0f;
        play.Run("wait 1");
        Assert.Equal((0, 0), (reserved, periodic));
        Time.timeScale = 1f;
        play.Run("wait 0.6");
        Assert.Equal(1, reserved);
        // Over 0.6 scaled seconds the 0.5 s job fires once, and the 0.1 s job fires about six
        // times; 4 to 7 allows for frame timing.
        Assert.InRange(periodic, 4, 7);
        stopPeriodic();
        int stoppedAt = periodic;
        play.Run("wait 0.5");
        Assert.Equal(stoppedAt, periodic);
        // A single failure log shows the throwing job ran once and was dropped, while the job
        // added after it kept running every frame.
        Assert.True(afterFailure > 20);
        Assert.Single(Host.Logs, l => l.Contains("[DelegationWorker]Job failed"));
    }

    [Fact]
    public void PoolHandsOutItsIdleCopiesAgainAndParksOnlyForcedStrangers()
    {
        using var play = new Play().Load("Test");
        var pool = new ObjectPool("Pool");
        const string coin = "Prefabs/Item/Coin";
        pool.CreateObject(coin, 1);
        Assert.True(pool.HasObject(coin));
        var first = pool.Get(coin);
        Assert.True(first.activeSelf);
        Assert.False(pool.HasObject(coin));
        // The pool is empty after the first Get, so this Get makes a new copy.
        var second = pool.Get(coin);                    // grows when empty
        Assert.NotSame(first, second);

        pool.Keep(first, true);
        // Keeping the same object twice parks it once: after one Get hands it back, HasObject is
        // false again.
        pool.Keep(first, true);                         // kept once
        Assert.False(first.activeSelf);
        Assert.Same(first, pool.Get(coin));
        Assert.False(pool.HasObject(coin));

        var stranger = new GameObject("Stranger");
        // With false, an object from outside the pool stays active; with true it is deactivated,
        // but Get still never hands it out for the coin path.
        pool.Keep(stranger, false);
        Assert.True(stranger.activeSelf);
        pool.Keep(stranger, true);
        Assert.False(stranger.activeSelf);
        Assert.NotSame(stranger, pool.Get(coin));
    }

    [Fact]
    public void TableRecordReadsTypedFieldsAndLogsAMissingOne()
    {
        using var play = new Play();
        var map = new GameInfoTableFactory().CreateGameInfoTable("Map", true);
        var snow = map.GetRecord(8);
        Assert.Equal(eMapTheme.Snow, snow.GetEnumData<eMapTheme>("Theme"));
        Assert.Equal("Prefabs/LevelObjects/Floor", snow.GetResourcePath("Floor"));
        Assert.Equal(1f, snow.GetFieldData<Color>("BG Color").a);
        // A missing record gives null, and a missing field reads as int's default 0 and logs its
        // name.
        Assert.Null(map.GetRecord(99));
        Assert.Equal(0, snow.GetFieldData<int>("NoSuchField"));
        Assert.Contains(Host.Logs, l => l.Contains("not found field - NoSuchField"));
    }
}
