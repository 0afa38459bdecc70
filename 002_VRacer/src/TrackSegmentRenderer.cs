using UnityEngine;

/// <summary>
/// Marks generated track part objects; it holds no behaviour.
/// </summary>
public class TrackSegmentRenderer : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
}
