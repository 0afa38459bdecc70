/*
 * Queues ByteLoader and StringLoader requests and polls them from Update, dropping each one once
 * its Refresh reports done. Both kinds take their ids from one shared counter, and that id is
 * passed back to their callbacks. Dummy requests just run their callback on the next Update. Any
 * request enables the component, and it disables itself once no loaders remain, so Update only
 * runs while work is pending.
 */
using UnityEngine;
using System.Collections.Generic;

public class FileLoader : JMonoSingleton<FileLoader> {
		List<ILoader> _loaders = new List<ILoader>();

		List<System.Action> _dummyFiles = new List<System.Action>();
		
		public float bandWidthDelay;
		
		int _id;

		public int RequestByteFile(string path, System.Action<int, byte[]> success, System.Action<int, string> error)
		{
			int id = _id++;
			JLog("Requesting byte file: " + AssetLocator.ResolvePath(path, false));
			ByteLoader.JLog = JLog;
			_loaders.Add(new ByteLoader(id, path, success, error));
			enabled = true;
			return id;
		}
		
		public int RequestStringFile(string path, System.Action<int, string> success, System.Action<int, string> error)
		{
			int id = _id++;
			JLog("Requesting string file: " + path +" is "+ AssetLocator.ResolvePath(path, false));
			StringLoader.JLog = JLog;
			_loaders.Add(new StringLoader(id, path, success, error));
			enabled = true;
			return id;
		}
		
		public void RequestDummyFile(System.Action success)
		{
			_dummyFiles.Add(success);
			enabled = true;
		}
		
		protected override void Awake ()
		{
			keepAliveWhenDeactivated = true;
			base.Awake ();
		}
		
		private void Update () {
			for (int i = 0; i < _loaders.Count; i++)
			{
				if (_loaders[i].Refresh())
				{
					_loaders.RemoveAt(i);
					// Stepping back keeps the index on the loader that shifted into the removed
					// slot.
					i--;
				}
			}
			
			for (int i = 0; i < _dummyFiles.Count; i++)
			{
				_dummyFiles[i]();
			}
			_dummyFiles.Clear();
	
			if (_loaders.Count == 0) {
				enabled = false;
			}
		}
}
