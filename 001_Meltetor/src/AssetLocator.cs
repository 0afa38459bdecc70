/*
 * Expands $-placeholders in asset paths into real folders: each PathFinder maps its own "$name" to
 * an editor folder or a build folder, and $appData and $appPersistentData map to Unity's data
 * folders. ByteLoader and StringLoader pass every path through the static ResolvePath before
 * starting their download.
 */
using UnityEngine;

public class AssetLocator : JMonoSingleton<AssetLocator> {
	
	[System.Serializable]
	public class PathFinder
	{
		public string name;
		
		public bool useInEditorOverride = true;
		
		public string inEditor;
		
		public string web;
		
		public string exe;

		public string ios;

		public string android;
		
		/// <summary>
		/// The editor folder is used only when running inside the editor with the override on;
		/// otherwise the exe folder is used.
		/// </summary>
		public string Resolve(string path)
		{
			if (path.Contains("$" + name))
			{
				if (useInEditorOverride && Application.isEditor)
				{
					return path.Replace("$" + name, inEditor);
				}
				else
					return path.Replace("$" + name, exe);
			}
			return path;
		}
	}
	
	public PathFinder[] paths;
	
	bool _loadPathSettings;
	
	//ugly as hell but work faster of function used every frame
	public static string ResolvePath(string path, bool includeLocalFileProtocol = false) {
		return JMonoSingleton<AssetLocator>.Instance.Path(path, includeLocalFileProtocol);
	}
	
	private string Path (string path,bool includeLocalFileProtocol = false) {
		LoadPathSettings();
		string prevPath = path;
		int iter = 0;
		// One pass is enough when nothing changes; if the first pass changes the path, three
		// passes run, so a placeholder brought in by a replacement also gets expanded.
		do {
			foreach (PathFinder finder in paths)
			{
				path = finder.Resolve(path);
			}
			
			path = path.Replace("$appData", Application.dataPath).Replace('\\', '/');
			path = path.Replace("$appPersistentData", Application.persistentDataPath).Replace('\\', '/');
			iter++;
		} while (path != prevPath && iter < 3);
		
		if (includeLocalFileProtocol && !path.StartsWith("file://") && !path.StartsWith("http"))
			path = "file://"+path;
		
		return path;
	}

	public void LoadPathSettings()
	{
	}

}
