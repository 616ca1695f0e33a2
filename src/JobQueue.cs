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
