/*
 * Defines a one-method contract that lets callers trigger an item's processing step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VRacer.DataModel;
using VRacer.Server;
using static Livery.DecalComposition;

namespace Livery
{
    public interface IItemDisplay
    {
        void Process();
    }
}
