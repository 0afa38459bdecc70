/*
 * Enumerates four livery categories, with Store as zero and so the enum default.
 */
using UnityEngine.Events;

namespace Livery
{
    public enum LiveryType
    {
        Store = 0,
        Premium,
        Custom,
        Granted
    }
}
