/*
 * Tweens the enlarged planet root's local rotation with DOTween in response to a latitude and
 * longitude. Init flips the sign of euler.z by hemisphere. When the longitude is too far from the
 * current side, it also snaps additionalRotation to a multiple of 90 degrees. It tweens only if
 * either value changed, and invokes the callback in both cases. Reset restores a negative z tilt
 * with no extra yaw.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace VRacer.UI.View
{
    public class PlanetRotate : MonoBehaviour
    {
        public float     time = 0.5f;
        public float     slowTime = 1.0f;
        public float     sideAngle = 45;
        public Transform enlargedRoot;

        public Vector3 euler; // is also euler angle of planet 

        public float additionalRotation;

        public void Init(float latitude, float longitude, bool slow = true,  Action callback = null)
        {
            bool rotate = false;

            float zRot = (latitude >= 0 ? -1 : 1) * Mathf.Abs(euler.z); // must be opposite to planet euler, so it is a north south pole flip

            // True only when the hemisphere sign actually changed; e.g. euler.z 30 with latitude
            // 10 becomes -30.
            rotate = zRot != euler.z;
            if (rotate)
                euler.z = zRot;
                

            // How far the longitude lies from the current extra yaw, wrapped into [-180, 180].
            // With additionalRotation 0 and longitude 0, r is -90, beyond a sideAngle of 45.
            float r = additionalRotation - longitude - 90;
            while (r > 180) r -= 360;
            while (r < -180) r += 360;
            if (Mathf.Abs(r) > sideAngle)
            { 
                zRot = longitude + 90;
                while (zRot < 0) zRot += 360;
                while (zRot >= 360) zRot -= 360;
                // Snaps to the nearest quarter turn: longitude 200 gives 290, which rounds to 270.
                // Longitude 350 gives 440 wrapped to 80, which rounds to 90.
                zRot = 90 * Mathf.RoundToInt(zRot / 90);
                rotate = rotate || (zRot != additionalRotation);
                additionalRotation = zRot;
            }

            if (rotate)
                enlargedRoot.DOLocalRotateQuaternion(Quaternion.Euler(euler) * Quaternion.Euler(new Vector3(0, additionalRotation, 0)), slow ? slowTime : time).OnComplete(() => { callback?.Invoke(); });
            else
                callback?.Invoke();
        }

        /// <summary>
        /// Clears the extra yaw and forces z negative, the same tilt Init picks for latitude &gt;=
        /// 0; no callback is involved.
        /// </summary>
        public void Reset()
        {
            additionalRotation = 0;
            euler.z = -Mathf.Abs(euler.z);
            enlargedRoot.DOLocalRotateQuaternion(Quaternion.Euler(euler), time);
        }
    }
}
