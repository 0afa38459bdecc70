/*
 * Holds one arbitrary object on a GameObject for other code to set and read.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Meltetor.UI
{
	public class UIData : MonoBehaviour
	{
		public object data;
	}
}
