/*
 * An empty MonoBehaviour with no members; attaching it has no effect.
 */
using UnityEngine;

public class UnitTest_IKSolver : MonoBehaviour
{
}
