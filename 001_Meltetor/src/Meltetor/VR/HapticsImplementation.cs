/*
 * Abstract backend that Haptics drives: Start picks a subclass, then enable, per-frame, continuous
 * and one-shot calls are forwarded to it.
 */
using UnityEngine;
using Bhaptics.SDK2;

namespace Meltetor.VR
{
    public abstract class HapticsImplementation
    {
        public abstract void Enable(bool state);
        public abstract void Update();
        public abstract void LateUpdate();
        public abstract void SetContinuous(bool left, int strength);
        public abstract void OneShot(bool left, int strength, float time);
    }
}
