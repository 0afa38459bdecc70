/*
 * Tests JobManager with a single worker. A job's Run goes to a worker thread, and its Complete
 * comes back on the main thread in a later frame. The Job helper records the thread and frame of
 * each call, plus an optional run order. Its onRun lets a test block or fail a run. Each test
 * waits for the outcome with RunUntil.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

public class JobTests : GameTest
{
    class Job : JobBase, IJob
    {
        public Action onRun;
        public int runThread;
        public int completeThread;
        /// <summary>
        /// Stays -1 until Complete runs, so a test can tell whether the job ever completed.
        /// </summary>
        public int completeFrame = -1;
        public List<string> runOrder;

        public void Run()
        {
            runThread = Thread.CurrentThread.ManagedThreadId;
            if (runOrder != null) runOrder.Add(name);
            if (onRun != null) onRun();
        }

        public void Complete()
        {
            completeThread = Thread.CurrentThread.ManagedThreadId;
            completeFrame = Time.frameCount;
        }
    }

    /// <summary>
    /// The workers tell the thread's synchronization context that they started. xunit gives the
    /// test body its own, which waits for them to end (they never do), so a frame first puts back
    /// the engine's, as in the game.
    /// </summary>
    static void MakeManager()
    {
        EngineHost.Frame();
        // One worker makes the order in which queued jobs run observable.
        Make<JobManager>("jobs", m => m.workerCount = 1);
    }

    [Fact]
    public void AJobRunsOnAWorkerAndCompletesOnTheMainThreadInALaterFrame()
    {
        MakeManager();
        Job job = new Job { type = 0 };
        // The frame at scheduling. Completion has to come in a later one.
        int frame = Time.frameCount;

        JobManager.Schedule(job);

        Assert.True(RunUntil(() => job.completeFrame >= 0));
        int main = Thread.CurrentThread.ManagedThreadId;
        Assert.NotEqual(main, job.runThread);
        Assert.Equal(main, job.completeThread);
        Assert.True(job.completeFrame > frame);
        Assert.True(JobManager.Instance.JobProcessingEmpty);
    }

    [Fact]
    public void UrgentTypesJumpTheQueueAndOthersGoByPriority()
    {
        GameObject cam = new GameObject("camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        MakeManager();
        List<string> order = new List<string>();
        ManualResetEventSlim started = new ManualResetEventSlim(), gate = new ManualResetEventSlim();
        // keeps the only worker busy while the others are queued
        JobManager.Schedule(new Job { type = 0, name = "busy", onRun = () => { started.Set(); gate.Wait(); } });
        // Waits up to 5 s until the busy job holds the worker. This way the next four jobs all sit
        // in the queue together.
        Assert.True(started.Wait(5000));

        Job last = new Job { type = 1, priority = 2, name = "later", runOrder = order };
        // Type 2 runs first although it is scheduled last. Among type 1 jobs, priority 1 goes
        // before 2, and equal priorities keep their scheduling order, so low runs before later.
        JobManager.Schedule(new Job { type = 1, priority = 2, name = "low", runOrder = order });
        JobManager.Schedule(new Job { type = 1, priority = 1, name = "high", runOrder = order });
        JobManager.Schedule(last);
        JobManager.Schedule(new Job { type = 2, name = "urgent", runOrder = order });
        // Releasing the gate lets the worker drain the queue.
        gate.Set();

        Assert.True(RunUntil(() => last.completeFrame >= 0));
        Assert.Equal(new[] { "urgent", "high", "low", "later" }, order);
    }

    [Fact]
    public void AJobWhoseRunThrowsIsDroppedWithoutCompleting()
    {
        MakeManager();
        int runs = 0;
        // The counter changes on the worker and is read on the main thread, hence Interlocked.
        Job failing = new Job { type = 0, onRun = () => { Interlocked.Increment(ref runs); throw new InvalidOperationException(); } };

        JobManager.Schedule(failing);

        Assert.True(RunUntil(() => runs > 0));
        // Extra frames and a short sleep leave room for a second run or a late Complete. The
        // assertions show neither happens.
        EngineHost.RunFrames(5);
        Thread.Sleep(50);
        Assert.Equal(1, runs);
        Assert.Equal(-1, failing.completeFrame);
        Assert.True(JobManager.Instance.JobProcessingEmpty);
    }
}
