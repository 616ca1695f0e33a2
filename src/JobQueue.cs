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
/// Update, pumped by Game), in the order they were added. DoWork returning false runs the job
/// again later; a finished job is destroyed.
/// </summary>
public class JobQueue
{
	private static readonly JobQueue sInstance = new JobQueue();
	public static JobQueue Instance
	{
		get
		{
			return sInstance;
		}
	}

	// Each list is touched only under its own lock.
	private readonly List<Job> mBackgroundJobs = new List<Job>();
	private readonly List<Job> mMainThreadJobs = new List<Job>();

	private System.Threading.Thread mWorker;

	/// <summary>
	/// Starts the background worker; jobs added before this wait for it. A second call does nothing.
	/// </summary>
	public void Initialize()
	{
		lock (mBackgroundJobs)
		{
			if (mWorker != null)
				return;

			mWorker = new System.Threading.Thread(RunBackgroundJobs);
			mWorker.IsBackground = true;
			mWorker.Name = "JobQueue";
			mWorker.Start();
		}
	}

	public void AddBackgroundJob(Job job)
	{
		lock (mBackgroundJobs)
		{
			mBackgroundJobs.Add(job);
			System.Threading.Monitor.Pulse(mBackgroundJobs);
		}
	}

	/// <summary>
	/// The job runs at the next Update, whichever thread hands it in; the callers, background jobs
	/// handing their result back, pass fromOtherThread true.
	/// </summary>
	public void AddMainThreadJob(Job job, bool fromOtherThread)
	{
		lock (mMainThreadJobs)
		{
			mMainThreadJobs.Add(job);
		}
	}

	/// <summary>
	/// Runs, on the main thread, the main-thread jobs handed in before this call; jobs they add wait
	/// for the next Update.
	/// </summary>
	public void Update()
	{
		Job[] jobs;
		lock (mMainThreadJobs)
		{
			if (mMainThreadJobs.Count == 0)
				return;

			jobs = mMainThreadJobs.ToArray();
			mMainThreadJobs.Clear();
		}

		for (int i = 0; i < jobs.Length; i++)
		{
			if (RunJob(jobs[i]))
				jobs[i].Destroy();
			else
				AddMainThreadJob(jobs[i], false);
		}
	}

	private void RunBackgroundJobs()
	{
		while (true)
		{
			Job job;
			lock (mBackgroundJobs)
			{
				while (mBackgroundJobs.Count == 0)
					System.Threading.Monitor.Wait(mBackgroundJobs);

				job = mBackgroundJobs[0];
				mBackgroundJobs.RemoveAt(0);
			}

			if (RunJob(job))
				job.Destroy();
			else
				AddBackgroundJob(job);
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
}
