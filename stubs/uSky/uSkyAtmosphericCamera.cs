// Stand-in for usky.uSkyAtmosphericCamera (uSky Pro sky package), written for this project: plain.
using UnityEngine;

namespace usky
{
    public class uSkyAtmosphericCamera : MonoBehaviour
    {
    }
}
