/*
 * Uploads and downloads ghost files between a server key and a local path, reporting through
 * optional success and error callbacks.
 */
using System;

public interface IServerDownloader {
	// key format: gamemode_track_highscorekey_server_token
	void UploadGhost (string key, string localDataPath, Action onSuccess = null, Action<string> onError = null);
	void DownloadGhost(string key, string localDataPath, Action onSuccess = null, Action<string> onError = null);
}
