// Stand-in for FMODUnity.RuntimeUtils (FMOD for Unity), written for this project: conversions from
// engine positions to FMOD's 3D attributes.
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeUtils
    {
        public static FMOD.VECTOR ToFMODVector(this Vector3 vec)
        {
            FMOD.VECTOR v;
            v.x = vec.x;
            v.y = vec.y;
            v.z = vec.z;
            return v;
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            FMOD.ATTRIBUTES_3D a = new FMOD.ATTRIBUTES_3D();
            a.forward = ToFMODVector(Vector3.forward);
            a.up = ToFMODVector(Vector3.up);
            a.position = ToFMODVector(pos);
            return a;
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            FMOD.ATTRIBUTES_3D a = new FMOD.ATTRIBUTES_3D();
            a.forward = ToFMODVector(transform.forward);
            a.up = ToFMODVector(transform.up);
            a.position = ToFMODVector(transform.position);
            return a;
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(GameObject go)
        {
            return To3DAttributes(go.transform);
        }
    }
}
