/*
 * Registers itself with UIMainController on Awake and spawns loading wheels from prefabs: a 2D one
 * under a given UI parent, or a 3D one on the main canvas that tracks a world position.
 */
using UnityEngine;
using Meltetor.UI.Interface;

namespace Meltetor.UI
{
	public class LoadingWheelController : MonoBehaviour, ILoadingWheelController
	{
		public LoadingWheel loadingWheel2D;
		public LoadingWheel loadingWheel3D;
		public LoadingWheel loadingWheelNotif2D;

		void Awake()
		{
			Interface.UIMainController.Instance.RegisterLoadingWheelController(this);
		}

		public GameObject Create(Transform parentUi)
		{
			Component go = Instantiate(loadingWheel2D, parentUi);
			go.transform.localScale = Vector3.one;
			return go.gameObject;
		}

		public GameObject Create(Vector3 worldPosition)
		{
			LoadingWheel go = Instantiate(loadingWheel3D, UIMainController.Instance.MainCanvas.transform);
			go.transform.localScale = Vector3.one;
			go.SetWorldPosition(worldPosition);
			return go.gameObject;
		}
	}
}
