/*
 * Additively loads the listed scenes, then temporarily detaches the Hangar UI root to render a
 * cubemap, then reattaches it and activates the configured objects.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
	public string[] scenesToLoad = new string[2] { "MainBike", "UI" };

	public GameObject[] activateAfterLoad;

	private bool _skipLoad;

	private void Awake()
	{
		// In the editor, loading is skipped when several scenes are already open.
		if (SceneManager.sceneCount > 1 && Application.isEditor)
		{
			_skipLoad = true;
		}
		StartCoroutine(Load());
	}

	private IEnumerator Load()
	{
		if (!_skipLoad)
		{
			string[] array = scenesToLoad;
			foreach (string sceneName in array)
			{
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
			}
		}
		// LoadScene completes on a later frame, so the loader waits before searching the loaded
		// scenes.
		yield return Globals.waitForEndOfFrame;
		yield return Globals.waitForEndOfFrame;
		UIRootPosition[] array2 = Object.FindObjectsOfType<UIRootPosition>(includeInactive: true);
		GameObject hangarRoot = null;
		// If several roots are named Hangar, the last one found is used.
		foreach (UIRootPosition x in array2)
		{
			if (x.name == "Hangar")
			{
				hangarRoot = x.gameObject;
			}
		}
		hangarRoot.SetActive(value: true);
		Transform hangarRootParent = hangarRoot.transform.parent;
		hangarRoot.transform.parent = null;
		yield return Globals.waitForEndOfFrame;
		// The cubemap renders with the hangar at the scene root, and the callback restores its
		// parent before activating the other objects.
		Object.FindObjectOfType<Meltetor.RenderToCubemap>().Render(delegate
		{
			hangarRoot.transform.parent = hangarRootParent;
			PostLoad();
		});
	}

	private void PostLoad()
	{
		GameObject[] array = activateAfterLoad;
		foreach (GameObject obj in array)
		{
			obj.SetActive(value: true);
		}
	}
}
