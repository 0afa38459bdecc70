// Stand-in for Cinemachine.CinemachinePipeline (Cinemachine 2), written for this project: marks the
// hidden "cm" child of a virtual camera that holds its Body, Aim and Noise components.
using UnityEngine;

namespace Cinemachine
{
    internal sealed class CinemachinePipeline : MonoBehaviour
    {
    }
}
