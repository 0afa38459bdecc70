// Stand-in for Cinemachine.CinemachinePipeline (Cinemachine 2), written for this project: marks the
// hidden "cm" child of a virtual camera that holds its Body, Aim and Noise components.
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachinePipeline : MonoBehaviour
    {
    }
}
