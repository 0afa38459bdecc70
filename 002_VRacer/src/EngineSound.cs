/*
 * Component with no members, so it has no behaviour of its own.
 */
using FMODUnity;
using UnityEngine;

public class EngineSound : MonoBehaviour
{

}
