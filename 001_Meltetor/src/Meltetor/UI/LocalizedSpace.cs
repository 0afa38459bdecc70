/*
 * Holds a key prefix that LocalizedText picks up from the same object or an ancestor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class LocalizedSpace : MonoBehaviour
    {
        public string space;
    }
}
