// Stand-in for usky.uSkyClouds2D (uSky Pro sky package), written for this project: plain.
using UnityEngine;

namespace usky
{
    public class uSkyClouds2D : MonoBehaviour
    {
        /// <summary>Updates the clouds (nothing to draw here); the game calls it by hand too.</summary>
        public void Update()
        {
        }
    }
}
