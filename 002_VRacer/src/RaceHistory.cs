using VRacer.DataModel;
using System;

/// <summary>
/// Standing results after a race.
/// </summary>
[Serializable]
public class RaceHistory 
{

}
