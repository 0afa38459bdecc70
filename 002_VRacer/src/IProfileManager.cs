/*
 * Describes the player profile service: nickname and user id, initialization that reports back
 * once entitlement is checked, logging, UI language and screenshot saving.
 */
using System;
using UnityEngine;

public interface IProfileManager {
	string NickName { get; }
	void PreInit ();
	void Init (Action onEntitlementChecked);
	void SetLog (bool state);
	string GetUILanguage ();

	string GameSparksUserId { get; }

	string EntitlementWarningMessage { get; }

	string SaveScreenshotToLibrary (Texture2D t);

	string ConnectionLog ();
}
