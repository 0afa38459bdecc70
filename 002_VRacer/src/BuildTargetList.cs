/*
 * Defines a Unity asset that lists build targets, each pairing a server type with a
 * high-resolution flag and a default quality name.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Targets", menuName = "VRacer/Build/Targets", order = 1)]
public class BuildTargetList : ScriptableObject
{
	public List<BuildTargetDefinition> list;
}

[System.Serializable]
public class BuildTargetDefinition
{
	public ServerType type;
	public bool hires;
	public string defaultQuality = "Quest";
}
