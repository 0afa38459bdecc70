/*
 * Keeps the object only on the Low performance level. At `Start` it deactivates and destroys
 * itself at any other level; otherwise it activates each direct child.
 */
using UnityEngine;

namespace Meltetor  
{
    public class Quest2Only : JMonoBehaviour
    {
        void Start()
        {
            var ps = JServices.Get<IPerformanceManager>();
            if(ps.CurrentLevel != PerformanceManager.PerformanceLevel.Low)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
            }
            else
            {
                Show(true);
            }
        }

        void Show(bool state)
        {
            // Only direct children are toggled; deeper descendants keep their own active flags.
            for(int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(state);
            }
        }
    }
}
