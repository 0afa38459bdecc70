using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A service locator. Handle service by type, providing a way to interact with them without using singleton.
/// </summary>
public class JServices : JMonoBehaviour
{
    /// <summary>
    /// This is set either to an existing JServices found in the scene or to a hidden object that
    /// survives scene loads.
    /// </summary>
    private static JServices _onlyInstance;

    /// <summary>
    /// Gets the service associated with the given type, if any. It will return null if none is found/
    /// </summary>
    /// <typeparam name="T">Service type</typeparam>
    /// <returns>Service implementation or null</returns>
    internal T Get<T>(bool logIfMissing = true) where T : class
    {
        T result = null;

        Type type = typeof(T);
        if (_serviceMap.ContainsKey(type))
        {
            result = _serviceMap[type] as T;
            if (result == null || (result is UnityEngine.Object && (UnityEngine.Object)(object)result == null))
            {
                result = null;
                // the service has been implemented by MonoBehaviour destroyed in the middle, consider it removed
                _serviceMap.Remove(type);
            }
        }
        // Each missing type is logged once. _missingServices is never cleared, so a type that goes
        // missing again later stays silent.
        if (result == null && logIfMissing && throwErrorOnMissingServices)
        {
            if (!_missingServices.Contains(type))
            {
                _missingServices.Add(type);
                JLogError("Missing service: " + type);
            }
        }
        return result;
    }

    /// <summary>
    /// Internally the service locator. Check access, then uses or replace implementation as needed to register the service.
    /// </summary>
    /// <typeparam name="T">Service type</typeparam>
    /// <param name="service">The instance of the service</param>
    /// <param name="callback">Called upon successful register</param>
    internal void InternalRegister<T>(T service, Action callback) where T : class
    {
        // If the same instance is already registered, nothing changes and the callback is not
        // called.
        T currentService = Get<T>(false);
        if (currentService != null)
        {
            if (currentService == service)
                return;

            // replace by calling unregister first
            InternalUnregister(currentService, null);

            JLog(((Type)typeof(T)) + " Service already implemented by "
                + (currentService is MonoBehaviour ? ((MonoBehaviour)((object)currentService) as MonoBehaviour).name + " (" + ((MonoBehaviour)((object)currentService)).GetType() + ")" : "??")
                + ", replacing by " + (service is MonoBehaviour ? ((MonoBehaviour)((object)service) as MonoBehaviour).name + "(" + ((MonoBehaviour)((object)service)).GetType() + ")" : ((object)service).GetType().ToString())
            );
        }

        // The key is the generic argument, not the runtime type, so an object registered as an
        // interface is not found by its concrete class.
        _serviceMap[typeof(T)] = service;

        JLog(string.Format("Registering service: {0}", typeof(T)));

        if (callback != null) callback();
    }

    /// <summary>
    /// Removes only the first key whose value is this service. If the service was registered under
    /// several types, the other keys remain.
    /// </summary>
    internal void InternalUnregister<T>(T service, Action callback) where T : class
    {
        if (service == null)
            return;

        foreach (KeyValuePair<Type, object> pair in _serviceMap)
        {
            if (pair.Value as T == service)
            {
                // Removing during foreach works here only because the loop returns right after.
                _serviceMap.Remove(pair.Key);

                if (callback != null) callback();

                return;
            }
        }
    }

    internal static JServices Instance
    {
        get
        {
            if (_onlyInstance == null)
            {
                // An existing instance in the scene takes priority over creating a new one.
                _onlyInstance = (JServices)UnityEngine.Object.FindObjectOfType<JServices>();
                if (_onlyInstance == null)
                {
                    var go = new GameObject("_JServices") { hideFlags = HideFlags.HideAndDontSave };
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    _onlyInstance = go.AddComponent<JServices>();

                    // Only a newly created locator scans the scene at this point.
                    LookUpServices();
                }
            }

            return _onlyInstance;
        }
    }

    [ContextMenu("ListServices")]
    private void ListServices()
    {
        int i = 1;
        foreach (KeyValuePair<Type, object> pair in _serviceMap)
        {
            JLog(string.Format("{0}. {1} implemented by {2}", i++, pair.Key, pair.Value));
        }
    }

    #region Public methods

    /// <summary>
    /// Creates the locator on first use, and logs a missing service once per type.
    /// </summary>
    public static T Get<T>() where T : class
    {
        return Instance.Get<T>(true);
    }

    /// <summary>
    /// Require a service, look it up if it is not already available.
    /// </summary>
    public static void Require<T>(MonoBehaviour requester) where T : class
    {
        // This is the fast path: there is no scene scan when the service is already registered.
        var srv = Instance.Get<T>(false);
        if (srv != null) return;

        DateTime start = DateTime.Now;

        // Asks every MonoBehaviour that implements IService to register itself, then checks again.
        var monos = FindObjectsOfType<MonoBehaviour>();
        foreach (var mono in monos)
        {
            var service = mono as IService;
            if (service != null)
                service.RegisterService();
        }
        Debug.Log("registration time: " + DateTime.Now.Subtract(start).TotalMilliseconds);
        srv = Instance.Get<T>(false);
        if (srv != null) return;

        JLogBase.LogError(requester.GetType() + ":" + requester.name + " requires a service that could not be found", typeof(JServices));
    }

    public static void LookUpServices()
    {
        // Reading Instance creates the locator, and when it builds a new object it already runs
        // this scan, so in that case the method returns here.
        if (_onlyInstance == null)
        {
            bool created = UnityEngine.Object.FindObjectOfType<JServices>() == null;
            var dummy = Instance;
            if (created) return;
        }
        JLogBase.Log("Look up services", typeof(JServices));
        DateTime start = DateTime.Now;

        var monos = FindObjectsOfType<MonoBehaviour>();
        foreach (var mono in monos)
        {
            var service = mono as IService;
            if (service != null)
                service.RegisterService();
        }
        JLogBase.Log("registration time: " + DateTime.Now.Subtract(start).TotalMilliseconds, typeof(JServices));
    }

    /// <summary>
    /// Return true if the service is instantiated or false otherwise.
    /// </summary>
    public static bool Exists<T>() where T : class
    {
        // Checks the field rather than Instance, so asking never creates the locator.
        if (_onlyInstance == null) return false;
        return (Instance.Get<T>(false) != null);
    }

    /// <summary>
    ///  Register the service with the service locator.
    /// </summary>
    /// <typeparam name="T">Class type IMPLEMENTING IService</typeparam>
    /// <param name="service">Instance</param>
    /// <param name="callback">Is called after the registration is done</param>
    public static void Register<T>(T service, Action callback = null) where T : class
    {
        // Only IService implementers are accepted, even though T may be any class.
        if (!(service is IService))
        {
            JLogBase.LogError(service + " must implement IService, aborting register", typeof(JServices));
            return;
        }
        Instance.InternalRegister(service, callback);
    }

    public static void Unregister<T>(T service, Action callback = null) where T : class
    {
        Instance.InternalUnregister(service, callback);
    }

    #endregion
    #region Private members
    /// <summary>
    /// Log an error if a service is not registered.
    /// </summary>
    public bool throwErrorOnMissingServices = true;
    // map of type => service
    internal Dictionary<Type, object> _serviceMap = new Dictionary<Type, object>();
    internal HashSet<Type> _missingServices = new HashSet<Type>();
    #endregion

}
