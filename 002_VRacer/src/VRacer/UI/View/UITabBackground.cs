/*
 * Sizes a tab strip's background to its tab count. LateUpdate watches the tab container's child
 * count; on a change it shows the background only when tabs exist and moves the left and right
 * joints symmetrically to count × spacing / 2 plus border. Even counts also shift everything by
 * half a spacing plus evenAdditionalOffset.
 */
using UnityEngine;

namespace VRacer.UI.View
{
    public class UITabBackground : MonoBehaviour
    {
        public Transform[] leftJoints;
        public Transform[] rightJoints;

        public Transform jointRoot;
        public Transform tabContainer;
        public Renderer skin;

        public float spacing    = 0.1333f;
        public float border     = 0.05f;
        public float evenAdditionalOffset  = 0.00333f;

        private int _count  = 0;

        private void Awake()
        {
            // Stays hidden until LateUpdate first sees a non-zero tab count.
            skin.enabled = false;
        }

        [ContextMenu("Refresh")]
        void    Refresh()
        {
            // Example with the defaults: 3 tabs give 0, with joints at ±0.24995. 2 tabs give
            // 0.06998, with the root at -0.06998, left joints at -0.11332 and right joints at
            // 0.25328.
            var additional = (_count % 2 == 0)  ?   evenAdditionalOffset + (spacing * 0.5f)     :   0;

            var p = jointRoot.localPosition;
            p.x     = -additional;
            jointRoot.localPosition = p;

            foreach (var t in leftJoints)
            {
                p = t.localPosition;
                p.x = -_count * spacing * 0.5f - border + additional;
                t.localPosition = p;
            }

            foreach (var t in rightJoints)
            {
                p = t.localPosition;
                p.x = _count * spacing * 0.5f + border + additional;
                t.localPosition = p;

            }
        }

        // Update is called once per frame
        void LateUpdate()
        {
            // Refresh runs only when the child count changes, not every frame.
            if (_count != tabContainer.childCount)
            {
                _count = tabContainer.childCount;

                skin.enabled = _count>0;
                if(skin.enabled)
                    Refresh();
            }
        }
    }
}
