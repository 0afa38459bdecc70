using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
namespace Meltetor.VR
{
  public class OculusHaptics : HapticsImplementation
  {
    /// <summary>
    /// Returns the left event list when left is true, otherwise the right one.
    /// </summary>
    private List<HapticEvent> Channel(bool left)
    {
      if (!left)
      {
        return this._right;
      }
      return this._left;
    }
    /// <summary>
    /// Holds 99 clips, one per strength level 1 to 99, so strength n plays the clip at index n - 1.
    /// </summary>
    private List<OVRHapticsClip> _clips = new List<OVRHapticsClip>();
    /// <summary>
    /// Element 0 of each channel list is the continuous slot; later elements are timed one-shot
    /// events.
    /// </summary>
    private List<HapticEvent> _left = new List<HapticEvent>();
    private List<HapticEvent> _right = new List<HapticEvent>();
    private bool _enabled = true;
    public OculusHaptics()
    {
      int sampleCount = 10;
      // For level 40 the amplitude is RoundToInt(255 * 40 * 0.01) = 102, and the ten samples
      // alternate 0 and 102.
      for (int level = 1; level < 100; ++level)
      {
        OVRHapticsClip clip = new OVRHapticsClip(sampleCount);
        int amplitude = Mathf.RoundToInt(255 * level * 0.01f);
        for (int sample = 0; sample < sampleCount; ++sample)
          clip.Samples[sample] = sample % 2 == 0 ? (byte) 0 : (byte) amplitude;
        OVRHapticsClip finalClip = new OVRHapticsClip(clip.Samples, clip.Samples.Length);
        this._clips.Add(finalClip);
      }
      // Time -1 is never counted down because ProcessChannel starts at index 1, so this slot is
      // never removed and SetContinuous can always write to it.
      this._left.Add(new HapticEvent(0, -1f));
      this._right.Add(new HapticEvent(0, -1f));
    }
    public override void Enable(bool state)
    {
      this._enabled = state;
      // Disabling clears both continuous slots; a strength of 0 still passes the check in
      // SetContinuous. Queued one-shots are not cleared, and OneShot does not check the enabled
      // flag.
      if (!this._enabled)
      {
        this.SetContinuous(false, 0);
        this.SetContinuous(true, 0);
      }
    }
    public override void SetContinuous(bool left, int strength)
    {
      if (!this._enabled && strength != 0)
        return;
      // Overwrites the continuous strength rather than adding an event.
      this.Channel(left)[0].strength = strength;
    }
    public override void OneShot(bool left, int strength, float time)
    {
      this.Channel(left).Add(new HapticEvent(strength, time));
    }
    public override void Update()
    {
      int leftStrength = this.ProcessChannel(this.Channel(true));
      if (leftStrength > 0)
        OVRHaptics.LeftChannel.Preempt(this._clips[Mathf.Min(leftStrength, this._clips.Count) - 1]);
      int rightStrength = this.ProcessChannel(this.Channel(false));
      if (rightStrength <= 0)
        return;
      OVRHaptics.RightChannel.Preempt(this._clips[Mathf.Min(rightStrength, this._clips.Count) - 1]);
    }
    /// <summary>
    /// Counts down every one-shot by unscaled time and drops the expired ones, then returns the
    /// largest strength left, including the continuous slot.
    /// </summary>
    private int ProcessChannel(List<HapticEvent> list)
    {
      for (int index = 1; index < list.Count; ++index)
      {
        list[index].remainingTime -= Time.unscaledDeltaTime;
        if (list[index].remainingTime < 0f)
        {
          list.RemoveAt(index);
          // Steps back after RemoveAt so the element that shifted into this index is not skipped.
          --index;
        }
      }
      int strength = 0;
      for (int index = 0; index < list.Count; ++index)
        strength = Mathf.Max(strength, list[index].strength);
      return strength;
    }
    public override void LateUpdate()
    {
      // Sends the clips queued by Update, which is why it runs after Update.
      OVRHaptics.Process();
    }
    private class HapticEvent
    {
      public int strength;
      public float remainingTime;
      public HapticEvent(int st, float time)
      {
        this.strength = st;
        this.remainingTime = time;
      }
    }
  }
  public class GenericHaptics : HapticsImplementation
  {
    private bool _enabled = true;
    private List<InputDevice> _left;
    private List<InputDevice> _right;
    public override void Enable(bool state)
    {
      this._enabled = state;
      if (!this._enabled)
      {
        this.SetContinuous(false, 0);
        this.SetContinuous(true, 0);
      }
    }
    private bool Prepare()
    {
      // Device lists are filled only on the first call and reused after that.
      if (this._left == null)
      {
        this._left = new List<InputDevice>();
        InputDevices.GetDevicesWithRole(InputDeviceRole.LeftHanded, this._left);
        this._right = new List<InputDevice>();
        InputDevices.GetDevicesWithRole(InputDeviceRole.RightHanded, this._right);
      }
      // Reports ready only when a left-handed device was found, so right-hand one-shots are
      // skipped when no left device exists.
      return this._left.Count > 0;
    }
    public override void Update()
    {
    }
    public override void LateUpdate()
    {
    }
    public override void SetContinuous(bool left, int strength)
    {
    }
    public override void OneShot(bool left, int strength, float time)
    {
      if (!this.Prepare())
        return;
      foreach (var l in (left ? this._left : this._right))
      {
        HapticCapabilities characteristics;
        if (l.TryGetHapticCapabilities(out characteristics) && characteristics.supportsImpulse)
        {
          uint channel = 0;
          // Strength is read as a percentage; for example 50 becomes an amplitude of 0.5, and time
          // is passed as the impulse duration.
          float amplitude = (float) strength / 100f;
          l.SendHapticImpulse(channel, amplitude, time);
        }
      }
    }
  }
  /// <summary>
  /// Every member does nothing, so callers can use haptics without checking for a device.
  /// </summary>
  public class NoHaptics : HapticsImplementation
  {
    public override void Enable(bool state)
    {
    }
    public override void Update()
    {
    }
    public override void LateUpdate()
    {
    }
    public override void SetContinuous(bool left, int strength)
    {
    }
    public override void OneShot(bool left, int strength, float time)
    {
    }
  }
  public abstract class VRCursor : MonoBehaviour
  {
    public abstract void SetCursorRay(Transform ray);
    public abstract void SetCursorStartDest(Vector3 start, Vector3 dest, Vector3 normal);
  }
}
