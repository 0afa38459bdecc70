/*
 * Renders a portrait texture of a bike's rider for a replay. A clone of the rider is posed under a
 * fixed anchor and captured through a dedicated camera. Rendering waits until half a second after
 * the replay started, then hands the texture to the callback and deletes the clone.
 */
using System;
using System.Collections;
using Meltetor;
using UnityEngine;

namespace Livery
{
    public class PortraitForReplay : JMonoBehaviour
    {
        [SerializeField]
        private Transform _pilot;
        [SerializeField]
        private Camera _view;
        
        public Texture t;
        public void RenderPortraitForReplay(BikeEngine bike, Action<Texture> callback)
        {
            if (bike == null)
                return;
            if (bike.GetComponentInChildren<BikerController>() == null)
                return;
                
            // A portrait already stored in the bike's data is passed on at once, and the coroutine
            // still runs, so the callback can fire a second time with a fresh render.
            if (bike.Data.portrait != null && callback!=null)
                callback.Invoke(bike.Data.portrait);
                
            StartCoroutine(Do(bike, callback));
        }

        IEnumerator Do(BikeEngine bike, Action<Texture> callback)
        {
            // Waits frame by frame until 0.5 s of the replay have elapsed, measured from the
            // replay manager's start time.
            while (Time.time - JServices.Get<IRaceReplayManager>().ReplayStartTime < .5f)
                yield return new WaitForEndOfFrame();
            
            
            BikerController biker = bike.GetComponentInChildren<BikerController>();
            // A clone is posed instead of the live rider, so the race rider is not moved. Clear is
            // called on the clone before it is parented and zeroed under the portrait anchor.
            biker = Instantiate(biker);
            biker.Clear();
            biker.transform.parent = _pilot;
            biker.transform.localPosition = Vector3.zero;
            biker.transform.localRotation = Quaternion.identity;
            RenderTexture _rt= new RenderTexture(400,400,1,RenderTextureFormat.ARGB32);
            _rt.name = "Portrait";
            _rt.antiAliasing = 4;
            var anim = biker.GetComponent<Animator>();
            anim.enabled = true;
            // Enabling the Animator and stepping it by 0.01 s applies a pose before the
            // end-of-frame render.
            anim.Update(.01f);
            yield return new WaitForEndOfFrame();
            DecalScreenshoter.Instance.RenderToTexture(_rt, _view);
            // The caller receives the RenderTexture and keeps it; only the cloned rider is
            // destroyed here.
            callback?.Invoke(_rt);
            DestroyImmediate(biker.gameObject);
            yield break;
        }
        
        [ContextMenu("Test")]
        void Test()
        {
            RenderPortraitForReplay(OpponentManager.Instance.RaceOpponents[1].bike,(x)=>t=x);
        }
    }
}
