/*
 * Declares a component with no fields or methods of its own.
 */
using UnityEngine;
using Meltetor.UI;
using Meltetor.StateMachines;

namespace Meltetor  
{
    public class UIPassthrough : JMonoBehaviour
    {
    }
}
