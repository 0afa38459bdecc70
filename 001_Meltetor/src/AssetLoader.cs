using UnityEngine;
using System.Collections.Generic;
using System.IO;

//load an asset bundle asynchronously
//may multiple @refrence the same asset
//each @ref may specify a callback delegate
//the loaded asset dispatch the event to each @ref

public class AssetLoader : JMonoSingleton<AssetLoader> {
	
	Dictionary<string, Request> _downloadList = new Dictionary<string, Request>();
	
	/// <summary>
	/// Requests polled once per frame until CheckIfDone reports true.
	/// </summary>
	List<Request> _pending = new List<Request>();
	
	public delegate void OnLoaded(object objectLoaded, int requestId);

	public bool logNow;
	
	private void Update() {
		//for all pending request
		if (_pending.Count > 0) {
			// Walk backwards so RemoveAt(i) does not skip the entry that shifts into slot i.
			for (int i = _pending.Count - 1; i >= 0; i--) {
				if (_pending[i].CheckIfDone()) {
					// Only aborted requests leave _downloadList here. Finished ones stay so later
					// callers reuse the loaded asset until Release disposes it.
					if (_pending[i].IsAborted) {
						foreach (KeyValuePair<string, Request> pair in _downloadList) {
							if (pair.Value == _pending[i]) {
								// Break right after Remove, because going on with a dictionary
								// changed during foreach throws.
								_downloadList.Remove(pair.Key);
								break;
							}
						}
					}
					_pending.RemoveAt(i);
				}
			}
		}

		// One-shot switch set from outside. It dumps every tracked request once, then resets
		// itself.
		if (logNow) {
			logNow = false;
			foreach (KeyValuePair<string, Request> req in _downloadList) {
				Debug.Log(req.Value);
			}
		}
	}

	//async load
	public int LoadImage(string path, OnLoaded callback)
	{
		//if lready requested and still in the list
		if (_downloadList.ContainsKey(path))
		{
			//get refrence
			ImageRequest request = _downloadList[path] as ImageRequest;
			
			//if image is still loading
			//add refence
			if (request != null && callback != null)
			{
				// If the image is already loaded, AddCallback runs the callback right away, before
				// this method returns.
				request.AddCallback(callback);
			}
			
			return request != null ? request.Id : -1;
		}
		
		JLog("loading image at path: " + path);
		
		if (path.StartsWith("http"))
		{
			ImageRequest request = new ImageRequest(new WWW(path), callback);
			_downloadList[path] = request;
			_pending.Add(request);
			return request.Id;
		}
		else if (File.Exists(path))
		{
			ImageRequest request = new ImageRequest(new WWW("file://" + path), callback);
			_downloadList[path] = request;
			_pending.Add(request);
			return request.Id;
		}
		else
		{
			JLog("file not found: " + path);
			// -1 means no request was made, and the callback is never invoked.
			return -1;
		}
	}
	
	//async load asset
	public int LoadAsset(string path, OnLoaded callback)
	{
		//if lready requested and still in the list
		if (_downloadList.ContainsKey(path))
		{
			//get refrence
			AssetBundleRequest request = _downloadList[path] as AssetBundleRequest;
			
			if (request == null) {
				JLog("houston we have a problem, a null entry in dictionnary for key="+path);
			}
			//if image is still loading
			//add refence
			if (request != null && callback != null) {
				request.AddCallback(callback);
			}
				
			return request != null ? request.Id : -1;
		}
		
		JLog("loading asset at path: " + path);
		
		if (path.StartsWith("http"))
		{
			JLog("web download...");
			AssetBundleRequest request = new AssetBundleRequest(new WWW(path), callback);
			_downloadList[path] = request;
			_pending.Add(request);
			return request.Id;
		}
		else if (File.Exists(path))
		{
			JLog("local loading...");
			AssetBundleRequest request = new AssetBundleRequest(new WWW("file://" + path), callback);
			_downloadList[path] = request;
			_pending.Add(request);
			return request.Id;
		}
		else
		{
			// As with images, a missing file returns -1 without calling the callback.
			JLogWarning("file doesn't exist: " + path);
			return -1;
		}
	}
	
	//async load any file as string
	public int LoadString(string path, OnLoaded callback)
	{
		return LoadString(path, true, callback);
	}

	public int LoadString(string path, bool timeStamp, OnLoaded callback)
	{
		//avoid caching issues
		if (timeStamp && path.StartsWith("http://"))
		{
			path += "?timeStamp=" + UnityEngine.Random.value.ToString();
			JLog("using timestamp");
		}
		
		JLog("requesting string file: " + path);
		
		if (path.StartsWith("http://") || path.StartsWith("file://")) {
			// Not added to _downloadList, so each call downloads on its own.
			URLRequest request = new URLRequest(new WWW(path), callback);
			//add in pending list to call back when done
			_pending.Add(request);
			return request.Id;
		}
		else if (File.Exists(path)) {
			// Read synchronously: the callback runs before this returns, with id -1.
			if (callback != null) callback(File.ReadAllText(path), -1);
			return -1;
		}
		else {
			JLogWarning("file doesn't exist: " + path);
			// Unlike images and bundles, a missing string file still calls back, with null.
			if (callback != null) callback(null, -1);
			return -1;
		}
	}
	
	//cancel load is used to cancel a request if
	//requester component was destroyed
	//or when the onLoad callback is no longer required
	
	//request to cancel load may be emitted in the same frame as another component may request to load same asset
	public void CancelLoad(int requestId)
	{
		//foreach request in list, look for the requestId
		foreach (KeyValuePair<string, Request> pair in _downloadList) {
			// Ids come from one static counter, so they are unique across all request types. Abort
			// only sets a flag; the WWW is disposed and the entry removed in the next Update.
			// Every caller sharing this path loses its load.
			if (pair.Value.Id == requestId) {
				pair.Value.Abort();
				return;
			}
		}
	}
	
	/// <summary>
	/// Drops one reference to o. When the owning request has no references left, its entry is
	/// removed so the next load fetches again.
	/// </summary>
	public void Release(UnityEngine.Object o) {
		foreach (KeyValuePair<string, Request> pair in _downloadList) {
			Request request = _downloadList[pair.Key];
			if (request != null && request.Release(o) && request.IsDisposed) {
				_downloadList.Remove(pair.Key);
				return;
			}
		}
	}
	
	class UIDObject {
		private int _id;
		
		private static int _nextId;
		
		public int Id {
			get{return _id;}
		}
		
		private static int GetNextId {
			get{return _nextId++;}
		}
		
		public UIDObject() {
			_id = GetNextId;
		}
	}
	
	/// <summary>
	/// Wraps one WWW download. Subclasses decide what object it produces and how references are
	/// counted.
	/// </summary>
	class Request : UIDObject {
		
		protected WWW _www;
		
		protected string _url;
		
		protected string _error;
		
		protected int _refCount;
		
		protected List<OnLoaded> _onLoaded;
		
		protected bool _aborted;
		
		public bool IsAborted {
			get{return _aborted;}
		}
		
		public virtual bool IsReady {
			get {return false;}
		}
		
		public virtual bool IsDisposed {
			get {return false;}
		}
		
		public List<OnLoaded> OnLoaded {
			get{return _onLoaded;}
		}
		
		public string Error {
			get {return _error;}
		}
		
		public Request(WWW www, OnLoaded callback) {
			_url = www.url;
			_www = www;
			if (callback != null) {
				AddCallback(callback);
			}
		}
		
		public void AddCallback(OnLoaded callback) {
			if (IsReady) {
				callback(GetLoadedObject(), Id);
			}//object already loaded, report !
			else {
				if (_onLoaded == null) {
					_onLoaded = new List<OnLoaded>();
				}
				_onLoaded.Add(callback);
			}//object not loaded yet, add it to the callback stack
		}
		
		/// <summary>
		/// True once the request can leave the pending list. On a download error, _error is kept,
		/// the callbacks never run, and true comes back through the final line.
		/// </summary>
		public bool CheckIfDone() {
			//return true only if not still downloading
			if (_aborted) {
				if (_www != null) {
					_www.Dispose();
					_www = null;
				}
				return true; 
			}//request aborted, remove from pending request
			
			if (_www != null && _www.isDone) {
				if (_www.error != null) {
					Debug.LogError("Error: " + _www.error);
					_error = _www.error;
					_www.Dispose();
					_www = null;
					_aborted = true;
				}
				else {
					ProcessLoadedWWW();
					
					if (_onLoaded != null) {
						for (int i = 0; i < _onLoaded.Count; i++) {
							// GetLoadedObject is called once per callback. Each call adds a
							// reference, and for bundles it makes a separate instance.
							_onLoaded[i](GetLoadedObject(), Id);
						}
					}
					// ProcessLoadedWWW must copy out everything it needs, because the WWW is
					// disposed here.
					_www.Dispose();
					_www = null;
					return true;
				}
			}
			return _www == null; //if true object ready
		}
		
		protected virtual void ProcessLoadedWWW() {
			
		}
		
		protected virtual object GetLoadedObject() {
			return null;
		}
		
		public virtual bool Release(UnityEngine.Object o) {
			return false;
		}

		public virtual void Abort() {
			_aborted = true;
		}
		
		public override string ToString() {
			return Id + " " + _url + " refs="+_refCount+" IsAborted="+_aborted+" IsReady="+IsReady+" IsDisposed="+IsDisposed;
		}
	}
	
	/// <summary>
	/// Each consumer gets its own Instantiate'd copy of the bundle's mainAsset. The bundle stays
	/// loaded until the last copy is released.
	/// </summary>
	class AssetBundleRequest : Request {
		private AssetBundle _bundle;
		
		List<UnityEngine.Object> _instances;

		public override bool IsReady {
			get {return _bundle != null;}
		}
		
		public override bool IsDisposed {
			get {return _www == null && _bundle == null;}
		}
		
		public AssetBundleRequest(WWW www, OnLoaded callback) : base(www, callback) {
		
		}
		
		protected override void ProcessLoadedWWW() {
			_bundle = _www.assetBundle;
		}

		protected override object GetLoadedObject() {
			if (_instances == null) {
				_instances = new List<UnityEngine.Object>();
			}
			_refCount++;
			// Each copy gets its list index as a suffix: with two copies loaded, the next one ends
			// in " #2".
			UnityEngine.Object o = UnityEngine.Object.Instantiate(_bundle.mainAsset);
			Debug.Log("instantiated: " + o);
			o.name = o.name + " #" + _instances.Count;
			_instances.Add(o);
			return o;
		}
		
		public override bool Release(UnityEngine.Object o)
		{
			if (o == null) {
				Debug.LogWarning("trying to release a null object...");
				return false;
			}
			
			if(_instances == null) return false;

			if(_instances.Contains(o))
			{
				_instances.Remove(o);
				_refCount--;
				
				if (_refCount == 0) //no more usage 
				{
					Debug.Log("disposing of loaded asset:"+o.name);
					// Unload(true) also destroys every object loaded from the bundle.
					_bundle.Unload(true);
					//clear the callbacks
					
					_onLoaded = null;
				}
				
				// The released copy is destroyed every time, even when other copies are still
				// alive.
				UnityEngine.Object.Destroy(o);//destroy instance, it will destroy all children
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// One Texture2D is shared by all consumers and destroyed when the count returns to 0.
	/// </summary>
	class ImageRequest : Request {
		private Texture2D _texture;
		
		public override bool IsReady {
			get{return _texture != null;}
		}
		
		public override bool IsDisposed {
			get {return _www == null && _texture == null;}
		}
		
		public ImageRequest(WWW www, OnLoaded callback) : base(www, callback) {
			
		}
		
		protected override void ProcessLoadedWWW() {
			// 2x2 is only a starting size. LoadImage replaces it with the image's own dimensions.
			_texture = new Texture2D(2,2);
			
			_texture.name = _www.url;
			
			_texture.LoadImage(_www.bytes);
		}
		
		protected override object GetLoadedObject() {
			_refCount++;
			return _texture;
		}
		
		public override bool Release(UnityEngine.Object o) {
			// Only the exact texture this request produced is counted down.
			if (o is Texture2D && (o as Texture2D) == _texture) {
				_refCount--;
	
				if (_refCount == 0) //no more usage 
				{
					UnityEngine.Object.Destroy(_texture);
					//clear the callbacks
					_onLoaded = null;
					_texture = null;
				}
					
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Text results are not reference counted and have no Release.
	/// </summary>
	class URLRequest : Request {
		private string text;

		public URLRequest(WWW www, OnLoaded callback) : base(www, callback) {
			
		}
		
		protected override void ProcessLoadedWWW() {
			text = _www.text;
		}
		
		protected override object GetLoadedObject() {
			return text;
		}
	}
}
