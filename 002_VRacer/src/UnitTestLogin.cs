/*
 * Debug GUI with two text fields and two buttons. The first button starts the ServerManager test
 * login sequence and logs the name from the returned user profile; the second calls the
 * password-clearing method.
 */
using UnityEngine;
using VRacer.DataModel;

public class UnitTestLogin : MonoBehaviour
{
	public string unitTestLogin;

	public string unitTestPassword;

	private void OnGUI()
	{
		unitTestLogin = GUILayout.TextField(unitTestLogin);
		unitTestPassword = GUILayout.TextField(unitTestPassword);
		if (GUILayout.Button("SteamLogin"))
		{
			JMonoSingleton<ServerManager>.Instance.TestLoginSequence(delegate(UserProfile x)
			{
				Debug.Log("Connected user profile=" + x.name);
			});
		}
		// This button and the UnitTestClearSteamPassword context-menu entry call the same method.
		if (GUILayout.Button("ClearPassword"))
		{
			ClearSteamPassword();
		}
	}

	[ContextMenu("UnitTestSteamLogin")]
	private void UnitTestLogIn()
	{
		JMonoSingleton<ServerManager>.Instance.TestLoginSequence(delegate(UserProfile x)
		{
			Debug.Log("User profile: " + x.name);
		});
	}

	[ContextMenu("UnitTestClearSteamPassword")]
	private void ClearSteamPassword()
	{
	}
}
