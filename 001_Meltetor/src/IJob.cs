using UnityEngine;

/// <summary>
/// Run is meant for a worker thread and must not use the Unity API. Complete is meant for the main
/// thread and runs after Run.
/// </summary>
public interface IJob {

    //when the job was submitted
    float submissionTime {get; set;}

    //start time of the job
    float startTime {get; set;}

    //end time of the job
    float endTime {get; set;}

    //complete start time
    float completeStartTime {get; set;}

    //when the job was completed
    float completeTime {get; set;}

    //name of the job
    string name {get; set;}

    //type of the job
    int type {get; set;}

    // unique id for this job
    int id {get; set;}
    
    //worker thread
    int worker {get; set;}

    //to be called in a worker-thread
    void Run();

    //to be called in the main thread
    void Complete();

    //get the priority based on the view-position
    void RefreshPriority(Transform viewPosition);

    //assignes a priority
    float priority {get; set;}
}
