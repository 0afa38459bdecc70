using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

namespace Meltetor {
  /// <summary>
  /// One free camera keyframe; pz wraps into plus or minus half the track length.
  /// </summary>
  [System.Serializable]
  public struct ViewInfo {

    public float px; //position across track
    public float py; //position up in meters
    public float pz; //position along track in meters
    
    public float ex; //vertical rotation. 0-> looking same direction than tangent to track
    public float ey; //horizontal rotation. 0-> looking same direction than tangent to track
    public float ez;

    public float hFraming;
    public float vFraming;
    public float fov;

    /// <summary> attached bike index  </summary>
    [JsonIgnore]
    public int attached;
    /// <summary> target bike index  </summary>
    [JsonIgnore]
    public int target;
    
    //1 -> normal time. 5 -> 5 times slower, 0.2 -> 5 times faster.
    public float time;

    [JsonIgnore]
    public Quaternion Rotation => Quaternion.Euler(ex,ey,ez);

    public void Interpolate(VShot shot, ViewInfo v1, ViewInfo v2, float p)
    {
      px = Mathf.Lerp(v1.px, v2.px, p);
      py = Mathf.Lerp(v1.py, v2.py, p);
      pz = Mathf.Lerp(v1.pz, v2.pz, p);
      // Slerp avoids the wrong way round jumps that lerping Euler angles gives near 0/360.
      var r = Quaternion.Slerp(v1.Rotation, v2.Rotation, p);
      ex = r.eulerAngles.x;
      ey = r.eulerAngles.y;
      ez = r.eulerAngles.z;
      hFraming = Mathf.Lerp(v1.hFraming, v2.hFraming, p);
      vFraming = Mathf.Lerp(v1.vFraming, v2.vFraming, p);
      fov = Mathf.Lerp(v1.fov, v2.fov, p);
      time = Mathf.Lerp(v1.time, v2.time, p);
      // Bike indices come from the shot, not the keyframes, so they are never blended.
      attached = shot.attached;;
      target = shot.target;
    }

    public override string ToString()
    {
      return $"{px},{py},{pz}";
    }
  }

}
