/*
 * Runs jobs on a pool of background threads and finishes them on the main thread in time-limited
 * slices. Schedule puts each job in a shared request list: job types 0, 2 and 100 go to the front,
 * and other types go in ascending priority order. Each worker thread loops, taking the front
 * request, calling Run and queuing the job for finalization. Update then dequeues finished jobs
 * and calls Complete, stopping when the frame budget measured by JobManagerWatch runs out.
 * Timestamps come from CurrentTime, which leaves out the idle gaps between batches, and profiling
 * data is collected only when profileJobs is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(JobManagerWatch))]
public class JobManager : JMonoSingleton<JobManager>
{
    public float sliceTimeInSynchMode = 0.01f; //How much CPU/Milliseconds spent at most per frame to collect worker results and finalize them

    /// <summary>
    /// Update compares this with the milliseconds elapsed since JobManagerWatch's Update this
    /// frame; while the frame time is below it, finalization continues past the 1 ms local slice.
    /// </summary>
    public float sliceTimeInASynchMode =
        0.01f; //How much CPU/Milliseconds spent at most per frame to collect worker results and finalize them

    /// <summary>
    /// When set, Update records the start time of each finalizing frame into frameHistory and
    /// per-job completion times into history.
    /// </summary>
    public bool profileJobs;

    [SerializeField] int _requestCount;
    int _newRequests;

    [SerializeField] float _lastJobEndTime;

    /// <summary>
    /// Update sets this when the finalize queue and the request list are both empty; the next
    /// Schedule adds the time since _lastFinalizeTime to _idleDelay and clears it.
    /// </summary>
    static bool _idle = false;

    static DateTime _lastFinalizeTime;
    static TimeSpan _idleDelay;

    static DateTime _startTime;

    DateTime timer = DateTime.Now;

    public List<JobProfilerEntry> history = new List<JobProfilerEntry>(1000);

    public Dictionary<Type, JobProfilerTypeFilter>
        historyType = new Dictionary<Type, JobProfilerTypeFilter>(); // List of unique simulation types present in history

    [NonSerialized] public List<float>
        frameHistory =
            new List<float>(
                1000);

    public int totalJobCount;

    /// <summary>
    /// Pending jobs, locked on the list itself; workers always take index 0, so the order Schedule
    /// builds is the order in which work starts.
    /// </summary>
    List<IJob> _requests = new List<IJob>();

    /// <summary>
    /// Jobs whose Run has finished on a worker, waiting for Complete on the main thread; enqueue
    /// and dequeue both lock on the queue.
    /// </summary>
    Queue<IJob> _finalize = new Queue<IJob>();

    public int lastJobRequestType;
    /// <summary>
    /// Guards _jobsInProgressAsync, which several worker threads change.
    /// </summary>
    public static object lockObject = new object();

    public int workerCount = 6; // Number of background thread

    int _jobsInProgressAsync;

    /// <summary>
    /// Volatile so that worker loops on other threads see the flag set by OnDestroy and leave their
    /// loop.
    /// </summary>
    volatile bool _destroyed;

    JobManagerWatch _watch;
    List<BackgroundWorker> _workers = new List<BackgroundWorker>();
    [SerializeField] int _finalizeCount;

    public class JobProfilerTypeFilter
    {
        public Type classType;
        public Color color = Color.red;
        public bool selected;
        public int type;

        public JobProfilerTypeFilter(IJob job)
        {
            classType = job.GetType();
            type = job.type;
        }

        /// <summary>
        /// Unselected filters read as white, so only selected job types show their own color.
        /// </summary>
        public Color Color
        {
            get
            {
                if (!selected)
                {
                    return Color.white;
                }

                return color;
            }
        }
    }

    public static void Schedule(IJob job)
    {
        JLogBase.Log("Schedule job", typeof(JobManager));

        // _startTime resets whenever history is empty, so CurrentTime counts from the first job;
        // within this class, history grows only while profileJobs is set.
        if (Instance.history.Count == 0) { _startTime = DateTime.Now; }

        // Example: the queue emptied at 10.0 s and this job arrives at 13.0 s, so 3 s is added to
        // _idleDelay and CurrentTime does not count the gap.
        if (_idle)
        {
            _idleDelay += DateTime.Now.Subtract(_lastFinalizeTime);
            _idle = false;
        }

        job.submissionTime = CurrentTime;
        Instance.lastJobRequestType = job.type;

        lock (Instance._requests)
        {
            // These types skip priority ordering and go ahead of every queued job, including
            // earlier jobs of the same types.
            if (job.type == 2 || job.type == 0 || job.type == 100)
            {
                Instance._requests.Insert(0, job);
            }
            else
            {
                // Priority is refreshed from the main camera's transform before ordering, so this
                // path needs a main camera.
                job.RefreshPriority(Camera.main.transform);

                int index = -1;

                // Finds the first request with a strictly greater priority and inserts before it,
                // which keeps ascending order and puts ties after earlier jobs. Example:
                // priorities [1, 3, 5] and a new 4 give [1, 3, 4, 5]; a new 6 finds no index and
                // is appended.
                for (int i = 0; i < Instance._requests.Count; i++)
                {
                    if (Instance._requests[i].priority > job.priority)
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    Instance._requests.Insert(index, job);
                }
                else
                {
                    Instance._requests.Add(job);
                }
            }

            Instance._newRequests++;
        }
    }

    /// <summary>
    /// Seconds since _startTime, minus the accumulated idle time, as a float; all job timestamps
    /// use it.
    /// </summary>
    static float CurrentTime => (float)(DateTime.Now.Subtract(_startTime + _idleDelay)).TotalSeconds;

    public static void StartLocalWatch()
    {
        Instance._watch.StartLocalWatch();
    }

    /// <summary>
    /// True only when no job is waiting for finalization, running on a worker or waiting in the
    /// request list.
    /// </summary>
    public bool JobProcessingEmpty
    {
        get
        {
            if (_finalize.Count > 0) { return false; }

            bool returnValue = true;
            lock (lockObject)
            {
                if (_jobsInProgressAsync > 0) { returnValue = false; }
            }

            if (returnValue)
            {
                lock (_requests)
                {
                    if (_requests.Count > 0) { returnValue = false; }
                }
            }


            return returnValue;
        }
    }

    /// <summary>
    /// True while no more than the given number of milliseconds have passed since the last
    /// StartLocalWatch; Update passes 1 to get a slice of about 1 ms.
    /// </summary>
    public static bool LocalWatchEllapsed(float timeLapseMilliseconds)
    {
        return timeLapseMilliseconds >= Instance._watch.LocalWatchTimeMilliSeconds;
    }

    public static float CurrentFrameTimeMilliSeconds => Instance._watch.CurrentFrameTimeMilliSeconds;

    protected override void Awake()
    {
        // Update, StartLocalWatch and the frame-time properties all read _watch.
        _watch = gameObject.AddComponent<JobManagerWatch>();
        base.Awake();

        // Each worker runs _worker_DoWork as a loop that lasts until OnDestroy, so workerCount is
        // read only here and later changes have no effect.
        for (int i = 0; i < workerCount; i++)
        {
            JobBackgroundWorker worker = new JobBackgroundWorker();
            worker.id = i;
            worker.DoWork += _worker_DoWork;
            worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
            worker.RunWorkerAsync();
            _workers.Add(worker);
        }
    }


    void Update()
    {
        if (_finalize.Count > 0)
        {
            // Restarting the local watch here makes the first loop test pass, so at least one job
            // completes each frame while the queue is not empty.
            _watch.StartLocalWatch();
            if (profileJobs)
            {
                frameHistory.Add(CurrentTime);
                _lastJobEndTime = Time.timeSinceLevelLoad;
            }

            // Continues while less than 1 ms has passed since the watch restart, or while the
            // frame so far is below sliceTimeInASynchMode milliseconds.
            while (_finalize.Count > 0 && (LocalWatchEllapsed(1) || CurrentFrameTimeMilliSeconds < sliceTimeInASynchMode))
            {
                IJob job = null;
                int remainingCount = 0;
                lock (_finalize)
                {
                    job = _finalize.Dequeue();
                    // The remaining count is read inside the same lock as the dequeue, so it
                    // matches the queue at the moment this job was taken.
                    remainingCount = _finalize.Count;
                }

                if (profileJobs)
                {
                    job.completeStartTime = CurrentTime;
                }

                // Complete runs on the main thread, in the order in which jobs finished Run.
                job.Complete();
                if (profileJobs)
                {
                    job.completeTime = CurrentTime;
                    history.Add(new JobProfilerEntry(job, history.Count));
                }

                // Marks the manager idle when this was the last finished job and no request is
                // pending; this starts the gap that Schedule later removes from CurrentTime.
                if (remainingCount == 0 && _requests.Count == 0)
                {
                    _idle = true;
                    _lastFinalizeTime = DateTime.Now;
                }
            }
        }

        // Copies the live counts into serialized fields so they show in the inspector.
        _finalizeCount = _finalize.Count;
        _requestCount = _requests.Count;
        totalJobCount = history.Count;
        _watch.frameTime = _watch.CurrentFrameTimeMilliSeconds;
    }

    void OnDestroy()
    {
        _destroyed = true;
    }

    void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        Debug.Log("Worker done");
    }

    void _worker_DoWork(object sender, DoWorkEventArgs e)
    {
        IJob workerJob = null;
        // Exits once the manager is destroyed; sleeps 5 ms when the request list is empty.
        while (!_destroyed)
        {
            lock (_requests)
            {
                if (_requests.Count > 0)
                {
                    // Taking the job and raising _jobsInProgressAsync inside the same _requests
                    // lock means JobProcessingEmpty never sees a job that is in neither place.
                    workerJob = _requests[0];
                    _requests.RemoveAt(0);
                    lock (lockObject) { _jobsInProgressAsync++; }
                }
            }

            if (workerJob == null)
            {
                Thread.Sleep(5);
            }
            else
            {
                // If Run throws, the error is logged and the job is never queued for Complete; the
                // counter below still drops.
                try
                {
                    workerJob.worker = (sender as JobBackgroundWorker).id;
                    workerJob.startTime = CurrentTime;
                    workerJob.Run();
                    workerJob.endTime = CurrentTime;
                    // The job is enqueued before the counter drops, so it is always visible either
                    // as in progress or as awaiting finalization.
                    lock (_finalize) { _finalize.Enqueue(workerJob); }
                }
                catch (Exception err) { Debug.Log("JobManager Error " + err.Message + " stack=" + err.StackTrace); }
                finally { workerJob = null; }

                lock (lockObject) { _jobsInProgressAsync--; }
            }
        }
    }

    public class JobBackgroundWorker : BackgroundWorker
    {
        public int id;
    }
}
