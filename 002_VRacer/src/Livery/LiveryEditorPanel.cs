/*
 * Base for livery editor panels: while a panel is enabled, its optional commonTools object stays
 * active, and it is hidden again on disable.
 */
using UnityEngine;

namespace Livery
{
    public class LiveryEditorPanel : MonoBehaviour
    {
        public GameObject commonTools;

        protected virtual void OnEnable()
        {
            if (commonTools != null)
            {
                commonTools.SetActive(true);
            }
        }

        protected virtual void OnDisable()
        {
            if (commonTools != null)
            {
                commonTools.SetActive(false);
            }
        }
    }
}
