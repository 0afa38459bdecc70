/*
 * Editor-only probe that applies timeSpeed to the global time scale every frame. It also queries
 * the current track's AI helper at a lap position and draws a yellow unit cube at
 * nearest.Position.
 */
using UnityEngine;

public class UnitTestReplayAnim : MonoBehaviour
{
	[Range(0f, 1f)]
	public float quaternionDampening;

	public bool noRotation;

	public bool testEncoding;

	[Range(0f, 1f)]
	public float timeSpeed = 1f;

	[Range(0f, 1f)]
	public float animationSpeed = 1f;

	public float progressOnLap;

	public int frameOffset = 5;

	public BikeData nearest = new BikeData();

	private Track _track;

	private void Start()
	{
		// In builds the component disables itself, so Update never changes Time.timeScale outside
		// the editor.
		if (!Application.isEditor)
		{
			base.enabled = false;
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.O))
		{
			Debug.Break();
		}
		Time.timeScale = timeSpeed;
		// The track is fetched lazily from Globals until one exists, then cached.
		if (_track == null)
		{
			_track = Globals.Track;
		}
		if (_track != null)
		{
			// The floor of progressOnLap plus one is passed, so 2.7 gives 3. The nearest object,
			// which the gizmo draws, is passed as the last argument.
			_track.TrackInfo.GetAIHelper(Mathf.FloorToInt(progressOnLap) + 1, 0, nearest);
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(nearest.Position, Vector3.one);
	}
}
