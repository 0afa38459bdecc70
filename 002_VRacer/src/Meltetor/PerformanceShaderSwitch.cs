/*
 * At `Start`, on the Low performance level only, asks the performance manager to switch shaders
 * under this transform, passing `discardList` along.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor  
{
    public class PerformanceShaderSwitch : JMonoBehaviour
    {
        public List<Transform> discardList;

        void Start()
        {
            var ps = JServices.Get<IPerformanceManager>();
            if(ps.CurrentLevel == PerformanceManager.PerformanceLevel.Low) 
                ps.SwitchShaders(transform, discardList);
        }
    }
}
