/*
 * Deactivates its GameObject, and destroys it if `destroy` is set, when the performance manager's
 * current level is below `minLevel`. The check runs at `Start` and from the Refresh context menu.
 */
using UnityEngine;

namespace Meltetor  
{
    public class PerformanceActivated : JMonoBehaviour
    {
        public PerformanceManager.PerformanceLevel minLevel = PerformanceManager.PerformanceLevel.Medium;
        public bool destroy = false;

        void Start()
        {
            Refresh();
        }

        [ContextMenu("Refresh")]
        void Refresh()
        {
            var ps = JServices.Get<IPerformanceManager>();
            // This relies on the declaration order of `PerformanceLevel`. An object at or above
            // the minimum is left as it is, not reactivated.
            if(ps.CurrentLevel < minLevel)
            {
                gameObject.SetActive(false);
                if(destroy) Destroy(gameObject);
            }
        }
    }
}
