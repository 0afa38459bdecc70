/*
 * A component with no members; attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class PostProcessLOD : MonoBehaviour
{
}
