// Stand-in for Cinemachine.NoiseSettings (Cinemachine 2), written for this project: plain, a noise
// profile asset known by its name; the stand-in adds no shake.
using UnityEngine;

namespace Cinemachine
{
    public class NoiseSettings : ScriptableObject
    {
    }
}
