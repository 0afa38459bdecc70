/*
 * A serializable replay record of a pickup: its spawn frame, a lifespan that stays -1 until set,
 * its type, and a seven-float array. Position and Rotation are rebuilt from that array and are
 * excluded from JSON.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class ReplayPickupItem
{
	public int frame;

	public float lifeSpan = -1f;

	public float[] posAndRot;

	public Pickup type;

	[JsonIgnore]
	public Vector3 Position => new Vector3(posAndRot[0], posAndRot[1], posAndRot[2]);

	[JsonIgnore]
	public Quaternion Rotation => new Quaternion(posAndRot[3], posAndRot[4], posAndRot[5], posAndRot[6]);

	/// <summary>
	/// The parameterless constructor lets Json.NET create instances during deserialization.
	/// </summary>
	public ReplayPickupItem()
	{
	}

	public ReplayPickupItem(Transform t, Pickup type)
	{
		if (t != null)
		{
			// The layout is position x, y, z followed by rotation quaternion x, y, z, w, which is
			// the order Position and Rotation read back.
			posAndRot = new float[7]
			{
				t.position.x,
				t.position.y,
				t.position.z,
				t.rotation.x,
				t.rotation.y,
				t.rotation.z,
				t.rotation.w
			};
		}
		frame = JMonoSingleton<PickupManager>.Instance.frame;
		this.type = type;
	}
}
