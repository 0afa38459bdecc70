/*
 * Sets up the brush editor's tabs on a private mode property, opening on tab index 1.
 */
using Meltetor;
using Meltetor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Livery
{
    public class DecalEditorBrushController : MonoBehaviour
    {
        public TabController mainTabs;
        PropertyController<int> mode = new PropertyController<int>(-1);

        void Start()
        {
            mainTabs.Awake();
            mainTabs.Init(mode, 1);
        }
    }
}
