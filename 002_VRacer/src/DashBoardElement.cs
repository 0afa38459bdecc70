/*
 * Lets dashboard widgets reach the DashBoardController above them, searching the parents on every
 * access.
 */
using UnityEngine;

public class DashBoardElement : MonoBehaviour
{
	private DashBoardController _dash;

	protected DashBoardController Dash
	{
        get
        {
			_dash = GetComponentInParent<DashBoardController>();
			return _dash;
        }
	}
}
