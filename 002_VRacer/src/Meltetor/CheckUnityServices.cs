/*
 * Works out once at startup whether the internet and Unity Services can be reached, and exposes
 * the result as State through the JServices registry. Awake resets the state to None and registers
 * this instance as ICheckUnityServices, so lookups can find it before Start runs. Start then
 * settles the state asynchronously, so readers may see None until that work finishes. OnDestroy
 * removes the registration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Policy;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Services.Core;

namespace Meltetor
{
    public class CheckUnityServices : JMonoBehaviour, IService, ICheckUnityServices
    {
        [Header("Debug")]
        [SerializeField]
        InternetState _state;
        [SerializeField]
        InternetState _simulateError;

        public InternetState State => _state;

        private void Awake()
        {
            _state = InternetState.None;

            RegisterService();
        }

        private async void Start()
        {
            // In the editor, a non-None _simulateError replaces every real check, so each failure
            // state can be shown without changing the network.
            if (Application.isEditor && _simulateError != InternetState.None)
            {
                _state = _simulateError;
            }

            else if (Application.internetReachability == NetworkReachability.NotReachable)
                _state = InternetState.NoInternet;

            else try
            {
                await UnityServices.InitializeAsync();
                _state = InternetState.Ready;
            }
            catch (Exception)
            {
                // When initialization throws, a plain web request decides whether the fault is
                // general connectivity or only Unity's services.
                StartCoroutine(TestConnectivity());
            }
        }

        public void RegisterService()
        {
            JServices.Register<ICheckUnityServices>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<ICheckUnityServices>(this);
        }

        IEnumerator TestConnectivity()
        {
            var req = UnityWebRequest.Get("https://www.google.com");
            yield return req.SendWebRequest();

            // A successful request proves the internet works, so the failure is put down to Unity
            // services alone.
            if (req.result == UnityWebRequest.Result.Success)
                _state = InternetState.NoUnityCloud;
            else
                _state = InternetState.NoInternet;
        }
    }
}
