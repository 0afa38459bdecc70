/*
 * Hands this object's transform to UIMainController.Instance as its Root during Awake.
 */
using UnityEngine;
using Meltetor.UI.Interface;

namespace Meltetor.UI
{
    public class RootCanvas : MonoBehaviour
    {
        private void Awake()
        {
            UIMainController.Instance.Root = transform;
        }
    }
}
