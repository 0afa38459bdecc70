using UnityEngine;
using System;

public class StringLoader : ILoader {
		string _path;
		
		int _id;
		
		WWW _www;
		
		Action<int, string> _success;
		
		Action<int, string> _error;
		
		float _startTime;
		
		float _delay;
		
		bool _done;

		public static Action<string> JLog;
		
		public StringLoader(int id, string path, Action<int, string> success, Action<int, string> error) {
			_id = id;
			_path = AssetLocator.ResolvePath(path, true);
			
			_success = success;
			_error = error;
			
			_www = new WWW(_path);
		}

		bool IsReadyWithDelay()
		{
			
			if (!_www.isDone)
				return false;
			
			//test if we shoudl apply artifical delay to simulate a low bandwith
			if (JMonoSingleton<FileLoader>.Instance.bandWidthDelay > 0f)
			{
				if (_startTime == 0f)
				{//first time !
					_startTime = Time.time;
					_delay = UnityEngine.Random.Range(0.5f, 1f) * JMonoSingleton<FileLoader>.Instance.bandWidthDelay;
				}
				// Keeps reporting not ready until the random wait of half to all of bandWidthDelay
				// has passed.
				return Time.time - _startTime > _delay;
			}
			
			return true;
		}
		
		public bool Refresh ()
		{
			if (!_done && IsReadyWithDelay()) {
				if (_www.error != null) {
					Debug.LogError (_www.error + " at "+ _path);
					
					if (_error != null) {
						_error (_id, _www.error + " at "+ _path);
					}
				}
				else
				{
					_success (_id, _www.text);
				}
				// After this, Refresh always returns true without calling anything again.
				_done = true;
			}
			
			return _done;
		}
}
