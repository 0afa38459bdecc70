/*
 * Spinning loading indicator that tracks a world point on screen or sits at its parent's origin.
 */
using UnityEngine;

namespace Meltetor.UI
{
	public class LoadingWheel : MonoBehaviour
	{
		public float rotationSpeed = 360;
		Vector3 _worldPosition;
		bool _useWorldPosition;

		public void SetWorldPosition(Vector3 worldPosition)
		{
			_worldPosition = worldPosition;
			_useWorldPosition = true;
		}

		void Update()
		{
			// Clockwise; frame time is capped at 0.033 s, so one step turns at most about 12
			// degrees at 360 per second.
			transform.Rotate(0, 0, -rotationSpeed * Mathf.Min(0.033f, Time.deltaTime), Space.Self);

			if (_useWorldPosition)
			{
				Interface.UIMainController.PositionSpriteOnScreen(transform, _worldPosition);
			}
			else
			{
				transform.localPosition = Vector3.zero;
			}
		}
	}
}
