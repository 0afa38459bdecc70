using System;
using UnityEngine;

//struct used to track profiling data
//can't use JobProfile, as it inherit from MonoBehaviour
//as we copy the changing profile data to avoid conflict when updating
//also script execution order might be different than JobQueue
//so we can't simply make a link to job in the system
public struct JobProfilerEntry {
	/// <summary>
	/// uid is given by the caller and is separate from the job's own id.
	/// </summary>
	public int uid;
	//==
	public float submissionTime;
	public float startTime;
	public float endTime;
	
	public float completeStartTime;
	public float completeTime;
	
	public int worker;
	public int id;
	public string name;
	public int type;
	public Type classType;

	/// <summary>
	/// A snapshot: values are copied when the entry is built, and later changes on the job do not
	/// show up here.
	/// </summary>
	public JobProfilerEntry(IJob job, int uniqueId) {
		submissionTime = job.submissionTime;
		startTime = job.startTime;
		endTime = job.endTime;
		completeStartTime = job.completeStartTime;
		completeTime = job.completeTime;
		worker = job.worker;
		id = job.id;
		name = job.name;
		type = job.type;
		// The job's runtime class, not the IJob interface.
		classType = job.GetType();
		uid = uniqueId;
	}
};

public class JobBase {
	//profiling
	public float submissionTime { get; set; }
	public float startTime { get; set; }
	public float endTime { get; set; }
	public float completeStartTime { get; set; }
	public float completeTime { get; set; }
	public int worker { get; set; }
	public int id { get; set; }
	public string name { get; set; }
	public int type { get; set; }

	public float priority { get; set; }

	/// <summary>
	/// Does nothing by default. Subclasses recompute priority from the view position.
	/// </summary>
	public virtual void RefreshPriority(Transform viewPosition) {
	}
}
