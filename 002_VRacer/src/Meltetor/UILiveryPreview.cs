/*
 * Declares a component whose `Preview` method takes a livery and a store id and performs no work.
 */
using UnityEngine;
using Meltetor.UI;
using Meltetor.StateMachines;

namespace Meltetor  
{
    public class UILiveryPreview : JMonoBehaviour
    {
        public void Preview(Livery.DecalComposition livery, int storeId)
        {
        }
    }
}
