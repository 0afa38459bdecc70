/*
 * An empty component type that derives from JMonoBehaviour and adds no members.
 */
using UnityEngine;

public class FullMesh : JMonoBehaviour
{
}
