/*
 * Declares a component with no members; DecalEditorController references it as decalFilterPanel.
 */
using UnityEngine;

namespace Livery
{
    public class DecalEditorPartFilterController : MonoBehaviour
    {

    }
}
