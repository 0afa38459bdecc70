/*
 * Declares a component with no fields or behaviour of its own.
 */
using Meltetor.UI.Interface;
using Meltetor;
using UnityEngine;

namespace Meltetor
{
    public class UI_IAPOptions : JMonoBehaviour
    {
    }
}
