/*
 * Declares a MonoBehaviour with no members, so attaching it adds no behaviour.
 */
using UnityEngine;
using VRacer.DataModel;

namespace VRacer.UI.View
{
    public class UIResult_CheckUnlockables : MonoBehaviour
    {
    }
}
