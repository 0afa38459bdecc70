/*
 * Attaches this effect to the main camera on `Awake`. Over `time` seconds it drives a
 * post-processing Volume's weight along the `weight` curve, then destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Meltetor  
{
    public class MineFx : JMonoBehaviour
    {
        public AnimationCurve weight;
        public Volume volume;

        public float time = 1;

        float _time;

        void Awake()
        {
            transform.parent = Globals.Camera.transform;
            transform.localPosition = Vector3.zero;

            _time = 0;
        }

        void Update()
        {
            // The curve is sampled at progress from 0 toward 1, before the increment, so the first
            // frame samples 0. Example: with `time` 2, after 0.5 s it samples 0.25.
            volume.weight = weight.Evaluate(_time / time);
            _time += Time.deltaTime;
            if(_time >= time) Destroy(gameObject);
        }
    }
}
