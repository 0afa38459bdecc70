/*
 * Turns a set of UI binders into one keyframeable value: CurrentValue snapshots every binder's
 * value into a BinderValues array, and Interpolate writes blended values back.
 */
using System;
using UnityEngine;

namespace Meltetor {
  public class BikeRigCircleController : JMonoBehaviour, IKeyFramed {
    public UISticksBinder[] binders;

    [Serializable]
    public struct BinderValues {
      public float[] p;
      
      public void Set(BikeRigCircleController c) {
        p = new float[c.binders.Length];
        for (var i=0; i< p.Length; i++) {
          p[i] = c.binders[i].value.Value;
        }
      }
    }
    
    private bool _changed;

    public ComboSliderController noiseSelector;

    public int Type => 1;

    public void SendInput(bool state)
    {
      
    }

    public object CurrentValue {
      get {
        var l = new BinderValues();
        l.Set(this);
        return l;
      }
    }

    public event Action OnChanged;

    private void Start()
    {
      foreach (var binder in binders)
      {
        binder.value.OnValueChanged += Changed;
      }
    }

    private void Changed(float x)
    {
      _changed = true;
    }

    private void LateUpdate()
    {
      // A binder change only sets a flag, so OnChanged fires at most once per frame however many
      // binders moved.
      if(_changed)
      {
        _changed = false;
        OnChanged?.Invoke();
      }
    }

    public void Interpolate(VShot shot, VKeyFrame k1, VKeyFrame k2, float lerp)
    {
      var v1 = (BinderValues) k1.value;
      var v2 = (BinderValues) k2.value;

      // Both keyframes must hold BinderValues with at least as many entries as there are binders,
      // and index i of p matches binder i.
      for (var i = 0; i < binders.Length; i++)
        binders[i].value.Value = Mathf.Lerp(v1.p[i], v2.p[i], lerp);
    }
  }
}
