/*
 * Downloads the raw bytes of a resolved path with a WWW started in the constructor. FileLoader
 * calls Refresh every frame until it returns true, by which point the success callback, or the
 * error callback if one was given, has run once.
 */
using UnityEngine;
using System;

public class ByteLoader : ILoader {
		string _path;
		
		int _id;
		
		WWW _www;
		
		Action<int, byte[]> _success;
		
		Action<int, string> _error;
		
		float _startTime;
		
		float _delay;
		
		bool _done;

		public static Action<string> JLog;
		
		public ByteLoader(int id, string path, Action<int, byte[]> success, Action<int, string> error) {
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
				// A zero start time marks the first poll after the download finished, so the delay
				// counts from then; with bandWidthDelay 2 the wait is between 1 and 2 seconds.
				if (_startTime == 0f)
				{//first time !
					_startTime = Time.time;
					_delay = UnityEngine.Random.Range(0.5f, 1f) * JMonoSingleton<FileLoader>.Instance.bandWidthDelay;
				}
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
					_success (_id, _www.bytes);
				}

				// Setting done keeps later Refresh calls from firing the callbacks a second time.
				_done = true;
			}
			
			return _done;
		}
}
