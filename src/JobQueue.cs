using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The dependency list is created on first add, and HasDependency stays true until every dependency
/// is cleared.
/// </summary>
public abstract class Job
{
	private List<Job> mDependencies;
	public bool HasDependency 
	{ 
		get 
		{ 
			return (mDependencies != null && mDependencies.Count > 0); 
		}
	}
	
	public abstract bool DoWork();

	public virtual void Destroy() {}

	/// <summary>
	/// A job already in the list is not added again.
	/// </summary>
	public void AddDependency(Job dependency)
	{
		if (mDependencies == null)
			mDependencies = new List<Job>();

		int count = mDependencies.Count;
		for (int i = 0; i < count; i++)
		{
			if (mDependencies[i] == dependency)
				return;
		}
		mDependencies.Add(dependency);
	}

	/// <summary>
	/// Removes only the first match. Does nothing if the job is absent or no dependency was ever
	/// added.
	/// </summary>
	public void ClearDependency(Job dependency)
	{
		if (mDependencies != null)
		{
			int count = mDependencies.Count;
			for (int i = 0; i < count; i++)
			{
				if (mDependencies[i] == dependency)
				{
					mDependencies.Remove(mDependencies[i]);
					break;
				}
			}
		}
	}
}

public class DelegateJob : Job
{
    public delegate void DoWorkDelegate();

    private DoWorkDelegate mDelegate;

    public DelegateJob(DoWorkDelegate workDelegate)
    {
        mDelegate = workDelegate;
    }

    /// <summary>
    /// Always reports true once the delegate returns.
    /// </summary>
    public override bool DoWork()
    {
        mDelegate();
        return true;
    }
}


/// <summary>
/// Runs jobs off the main thread (one worker thread, started by Initialize) and back on it (each
/// Update, pumped by Game). A job runs once it has no dependency left; DoWork returning false
/// runs it again later. A finished job is cleared from the dependencies of the jobs still queued
/// and then destroyed.
/// </summary>
public class JobQueue
{
    private static JobQueue s_instance;
    private static readonly object s_instanceLock = new object();

    public static JobQueue Instance
    {
        get
        {
            lock (s_instanceLock)
            {
                if (s_instance == null)
                {
                    s_instance = new JobQueue();
                }
                return s_instance;
            }
        }
    }

    // Touched by the worker thread only under _backgroundLock.
    private readonly List<Job> _backgroundJobs = new List<Job>();
    private readonly object _backgroundLock = new object();

    // Touched by the main thread only.
    private readonly List<Job> _mainThreadJobs = new List<Job>();

    // Main-thread jobs handed in from other threads wait here until the next Update.
    private readonly List<Job> _pendingMainThreadJobs = new List<Job>();
    private readonly object _pendingLock = new object();
    // Background jobs finished since the last Update, to be cleared from main-thread dependencies.
    private readonly List<Job> _finishedBackgroundJobs = new List<Job>();

    private System.Threading.Thread _worker;

    /// <summary>
    /// Starts the background worker; jobs added before this wait for it. A second call does nothing.
    /// </summary>
    public void Initialize()
    {
        lock (_backgroundLock)
        {
            if (_worker != null)
            {
                return;
            }
            _worker = new System.Threading.Thread(RunBackgroundJobs);
            _worker.IsBackground = true;
            _worker.Name = "JobQueue";
            _worker.Start();
        }
    }

    public void AddBackgroundJob(Job job)
    {
        lock (_backgroundLock)
        {
            _backgroundJobs.Add(job);
            System.Threading.Monitor.Pulse(_backgroundLock);
        }
    }

    /// <summary>
    /// fromOtherThread must be true when the caller is not the main thread (a background job
    /// handing its result back); such a job joins the main-thread jobs at the next Update.
    /// </summary>
    public void AddMainThreadJob(Job job, bool fromOtherThread = false)
    {
        if (fromOtherThread)
        {
            lock (_pendingLock)
            {
                _pendingMainThreadJobs.Add(job);
            }
        }
        else
        {
            _mainThreadJobs.Add(job);
        }
    }

    /// <summary>
    /// Runs, on the main thread, every main-thread job that is free of dependencies.
    /// </summary>
    public void Update()
    {
        lock (_pendingLock)
        {
            _mainThreadJobs.AddRange(_pendingMainThreadJobs);
            _pendingMainThreadJobs.Clear();
            foreach (Job done in _finishedBackgroundJobs)
            {
                foreach (Job job in _mainThreadJobs)
                {
                    job.ClearDependency(done);
                }
            }
            _finishedBackgroundJobs.Clear();
        }

        // A job may add further jobs while it runs; those wait for the next Update.
        int count = _mainThreadJobs.Count;
        int index = 0;
        for (int i = 0; i < count; i++)
        {
            Job job = _mainThreadJobs[index];
            if (!job.HasDependency && RunJob(job))
            {
                _mainThreadJobs.RemoveAt(index);
                foreach (Job other in _mainThreadJobs)
                {
                    other.ClearDependency(job);
                }
                ClearFromDependencies(job);
                job.Destroy();
            }
            else
            {
                index++;
            }
        }
    }

    private void RunBackgroundJobs()
    {
        while (true)
        {
            Job job = null;
            lock (_backgroundLock)
            {
                for (int i = 0; i < _backgroundJobs.Count; i++)
                {
                    if (!_backgroundJobs[i].HasDependency)
                    {
                        job = _backgroundJobs[i];
                        _backgroundJobs.RemoveAt(i);
                        break;
                    }
                }
                if (job == null)
                {
                    // Nothing runnable: sleep until a job is added, and look again now and then
                    // for dependencies cleared by main-thread jobs.
                    System.Threading.Monitor.Wait(_backgroundLock, 50);
                    continue;
                }
            }

            if (RunJob(job))
            {
                ClearFromDependencies(job);
                job.Destroy();
            }
            else
            {
                lock (_backgroundLock)
                {
                    _backgroundJobs.Add(job);
                }
            }
        }
    }

    /// <summary>
    /// A job that throws is logged and counts as finished.
    /// </summary>
    private static bool RunJob(Job job)
    {
        try
        {
            return job.DoWork();
        }
        catch (System.Exception e)
        {
            Debug.LogError("JobQueue: job " + job.GetType().Name + " failed: " + e);
            return true;
        }
    }

    private void ClearFromDependencies(Job done)
    {
        lock (_backgroundLock)
        {
            foreach (Job job in _backgroundJobs)
            {
                job.ClearDependency(done);
            }
        }
        lock (_pendingLock)
        {
            foreach (Job job in _pendingMainThreadJobs)
            {
                job.ClearDependency(done);
            }
            if (System.Threading.Thread.CurrentThread == _worker)
            {
                _finishedBackgroundJobs.Add(done);
            }
        }
    }
}
