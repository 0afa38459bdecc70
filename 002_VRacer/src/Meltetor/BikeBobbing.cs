/*
 * Gives an object an idle bobbing motion around its original local pose. On each axis a phase
 * ping-pongs between 0 and 1, is smoothed, mapped to ±amount and scaled by the amplitude. The
 * original pose is captured on the first Update after enabling. OnDisable restores it and clears
 * the flag, so the next enable recaptures.
 */
using UnityEngine;

namespace Meltetor
{
    public class BikeBobbing : AssetPlayModeBehaviour
    {
        [Range(0, 1)]
        public float amplitudeMultiplier;
        public Vector2 amplitudeRange = new Vector2(1, 10);
        public float MovementSpeed = 1f;
        public float RotationSpeed = 1f;
        public Vector3 MovementAmount = new Vector3(1, 1, 1);
        public Vector3 RotationAmount = new Vector3(1, 1, 1);
        Transform _Tm;
        Vector3 _PositionUpdateTime;
        Vector3 _RotationUpdateTime;

        bool _hasOriginPosition;
        Vector3 OriginLocalPos;
        Vector3 OriginLocalRot;

        Vector3 _offset;

        private void Start()
        {
            // Slightly different rates per axis (1, 1.05 and 0.95) make the axes drift out of
            // phase.
            _offset = new Vector3(1, 1.05f, 0.95f);
            _Tm = GetComponent<Transform>();
        }

        void Update()
        {

            _PositionUpdateTime += Time.deltaTime * MovementSpeed * _offset;
            _RotationUpdateTime += Time.deltaTime * RotationSpeed * _offset;

            // Example: a phase of 1.3 ping-pongs to 0.7, which smoothsteps to 0.784 and maps to
            // 0.568 × the axis amount.
            Vector3 position = new Vector3(
                Mathf.Lerp(-MovementAmount.x, MovementAmount.x, Mathf.SmoothStep(0f, 1f, Mathf.PingPong(_PositionUpdateTime.x, 1f))),
                Mathf.Lerp(-MovementAmount.y, MovementAmount.y, Mathf.SmoothStep(0f, 1f, Mathf.PingPong(_PositionUpdateTime.y, 1f))),
                Mathf.Lerp(-MovementAmount.z, MovementAmount.z, Mathf.SmoothStep(0f, 1f, Mathf.PingPong(_PositionUpdateTime.z, 1f))));

            Vector3 angles = new Vector3(
                Mathf.Lerp(-RotationAmount.x, RotationAmount.x, Mathf.SmoothStep(0f, 1f, Mathf.PingPong(_RotationUpdateTime.x, 1f))),
                Mathf.Lerp(-RotationAmount.y, RotationAmount.y, Mathf.SmoothStep(0f, 1f, Mathf.PingPong(_RotationUpdateTime.y, 1f))),
                Mathf.Lerp(-RotationAmount.z, RotationAmount.z, Mathf.SmoothStep(0f, 1f, Mathf.PingPong(_RotationUpdateTime.z, 1f))));

            // With the default range (1, 10), an amplitudeMultiplier of 0.5 gives a scale of 5.5.
            var mult = Mathf.Lerp(amplitudeRange.x, amplitudeRange.y, amplitudeMultiplier);

             // The pose is captured here rather than in Start so that each re-enable takes the
             // current pose as its origin.
             if(!_hasOriginPosition)
            {
                OriginLocalPos = _Tm.localPosition;
                OriginLocalRot = _Tm.localRotation.eulerAngles;
                _hasOriginPosition = true;
            }
            
             _Tm.localPosition = OriginLocalPos + mult*position;
             _Tm.localRotation = Quaternion.Euler(OriginLocalRot + mult * angles);
            
        }

        /// <summary>
        /// Puts the object back at its captured origin so that disabling leaves no offset.
        /// </summary>
        private void OnDisable()
        {
            if(_Tm != null)
            {
                _Tm.localPosition = OriginLocalPos;
                _Tm.localRotation = Quaternion.Euler(OriginLocalRot);
            }
            _hasOriginPosition = false;
        }
    }

}
