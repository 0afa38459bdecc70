/*
 * Routes networked spawn requests by pickup type to creation callbacks that other code registers
 * in SpawnerMethods. Each callback receives the id, time, ownership flag, pose and optional data,
 * and a type with no registered callback only logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Meltetor;


public class MultiSpawner : JMonoSingleton<MultiSpawner>
{
	public delegate GameObject Spawner(int id, double time, bool owner, Vector3 position, Quaternion rotation, string data = null);

	public Dictionary<Pickup, Spawner> SpawnerMethods = new();

	[PunRPC]
	public void Spawn(Pickup type, int id, double time, bool owner, Vector3 position, Quaternion rotation, string data = null) {
		if (!SpawnerMethods.TryGetValue(type, out var spawner)) {
			Debug.LogWarning("No spawner registered for pickup type " + type);
			return;
		}
		spawner(id, time, owner, position, rotation, data);
	}

	[PunRPC]
	public void Destroy(int id) { }
}
